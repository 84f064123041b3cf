using System;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Saves window states with app_update_state, one request at a time in the order they were asked
/// for.
/// </summary>
public class QueueHttpController : MonoBehaviour
{
    private HttpRequestNode httpRequestNode;
    private Task lastRequest = Task.CompletedTask;

    void Awake()
    {
        httpRequestNode = FindFirstObjectByType<HttpRequestNode>();
    }

    /// <summary>
    /// Takes the window's settings as they are now and sends them after every earlier save. A
    /// closing save marks them not loaded, so the window is not restored; without saveSettings
    /// only the position is sent. An empty workspaceId keeps the one in the settings.
    /// </summary>
    public Task QueueSaveRequest(WindowEntity window, bool saveSettings = true, bool isClosed = false, string workspaceId = "")
    {
        WindowSettings settings = window.windowSettings;
        settings.isLoaded = !isClosed;
        var payload = new UpdateAppStatePayload
        {
            App = new UpdateAppState
            {
                Id = settings.appId,
                WorkspaceId = workspaceId == "" ? settings.workspaceId : workspaceId,
                WindowPosition = settings.position,
                Settings = saveSettings ? JsonSerializer.SerializeToElement(settings) : null,
                Traceparent = Guid.NewGuid().ToString()
            }
        };
        lastRequest = SendAfter(lastRequest, payload);
        return lastRequest;
    }

    private async Task SendAfter(Task previous, UpdateAppStatePayload payload)
    {
        await previous;
        try
        {
            await httpRequestNode.SendJsonRpcRequestAsync("app_update_state", payload);
        }
        catch (Exception e)
        {
            Debug.LogError("Error app_update_state: " + e.Message);
        }
    }
}
