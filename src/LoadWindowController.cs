using System;
using System.Linq;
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
    /// Fetches the workspaces itself, takes the first by GUID order as InitHttp does, and opens each
    /// saved window still marked loaded with its position, scale, title and url.
    /// </summary>
    public async Task LoadWorkspacesWithApps()
    {
        try
        {
            var payload = new GetWorkspacePayload
            {
                Workspace = new GetWorkspace { Traceparent = Guid.NewGuid().ToString() }
            };
            JsonRpcResponse response = await gameManager.initHttp.httpRequestNode.SendJsonRpcRequestAsync("app_get_workspaces", payload);
            Workspace workspace = Workspace.GetWorkspaces(response.Result.Data).OrderBy(w => Guid.Parse(w.Id)).First();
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
