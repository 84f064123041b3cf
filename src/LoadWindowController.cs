using System;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Restores at start the windows that were left open in the first workspace.
/// </summary>
public class LoadWindowController : MonoBehaviour
{
    private GameManager gameManager;

    void Awake()
    {
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
    }

    /// <summary>
    /// Fetches the workspaces through InitHttp without starting apps, takes the first by GUID order,
    /// and opens each saved window still marked loaded with its position, scale, title and url.
    /// </summary>
    public async Task LoadWorkspacesWithApps()
    {
        try
        {
            await gameManager.initHttp.GetAllWorkspace(false);
            Workspace workspace = gameManager.initHttp.workspaces[0];
            foreach (UpdateAppState state in workspace.WindowStates)
            {
                if (state.Settings is JsonElement element && element.ValueKind == JsonValueKind.Object)
                {
                    WindowSettings settings = element.Deserialize<WindowSettings>();
                    if (settings.isLoaded)
                    {
                        gameManager.instantiateWindowController.InstantiateWindow(workspace.Id, settings.appId, settings.url, settings);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error loading saved windows: " + e.Message);
        }
    }
}
