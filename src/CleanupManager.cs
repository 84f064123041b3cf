/*
 * Holds back application shutdown until the backend has been asked to stop every app. The first
 * quit request is cancelled and starts CleanupResources, which sets isExiting, sends
 * app_stop_all_apps, waits quitDelay seconds and calls Application.Quit. That second quit request
 * finds isExiting set and is allowed through.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;


public class CleanupManager : MonoBehaviour
{
    [SerializeField]
    private HttpRequestNode httpRequestNode;
    private bool isExiting = false;
    private float quitDelay = 1.5f;

    private void Start()
    {
        // Replaces any Inspector value with the HttpRequestNode on this same object.
        httpRequestNode = GetComponent<HttpRequestNode>();
    }

    private void OnEnable()
    {
        Application.wantsToQuit += OnWantsToQuit;
    }

    private void OnDisable()
    {
        Application.wantsToQuit -= OnWantsToQuit;
    }

    private bool OnWantsToQuit()
    {
        if (!isExiting)
        {
            CleanupResources();
            // The cleanup keeps running unawaited, so this returns before the stop request
            // finishes.
            return false;
        }
        return true;
    }

    private async void CleanupResources()
    {
        try
        {
            if (!isExiting)
            {
                isExiting = true;
                var parameters = new
                {
                    app = new
                    {
                        traceparent = Guid.NewGuid().ToString()
                    }
                };

                Debug.Log("Cleaning up resources before shutdown...");

                try
                {
                    await httpRequestNode.SendJsonRpcRequestAsync("app_stop_all_apps", parameters);
                }
                catch (Exception ex)
                {
                    // A failed stop request is only logged; the wait and the quit still follow.
                    Debug.LogError($"Error during cleanup request: {ex}");
                }

                await Task.Delay(TimeSpan.FromSeconds(quitDelay));
                Debug.Log("Quitting application after cleanup.");
                Application.Quit();

            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }
    }


}
