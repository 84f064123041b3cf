/*
 * Connects a Vuplex web view to its window. Once the view is initialized, each URL change that
 * differs from the URL in windowSettings is stored on the window and a save is queued.
 * SetWebviewActive turns clicking, hovering and scrolling on or off together.
 */
using System;
using UnityEngine;
using Vuplex.WebView;

public class WebviewController : MonoBehaviour
{
    public int[] contentResolution;
    public WindowEntity windowEntity;
    public WebViewPrefab webViewPrefab;
    // Starts as the prefab does, with clicking, hovering and scrolling enabled.
    private bool isWebviewActive = true;

    void Awake()
    {
        webViewPrefab = GetComponent<WebViewPrefab>();
        // The WindowEntity is read from the grandparent of this object.
        windowEntity = transform.parent.parent.GetComponent<WindowEntity>();
    }

    async void Start()
    {
        if (windowEntity.CompareTag("Window"))
        {
            await webViewPrefab.WaitUntilInitialized();
            
            webViewPrefab.WebView.UrlChanged += async (sender, eventArgs) => {
                Debug.Log("URL changed: " + eventArgs.Url);

                if (eventArgs.Url != windowEntity.windowSettings.url)
                {
                    windowEntity.SetWindowSettings(windowEntity, windowEntity.gameManager.initHttp.workspaces[0].Id, "", "", null, eventArgs.Url, false);
                    await windowEntity.gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity, true, false, "");
                }
            };
        }
    }

    public void SetWebviewActive(bool isActive)
    {
        // The cached flag makes repeated calls with the same state do nothing.
        if (isWebviewActive == isActive)
        {
            return;
        }
        
        webViewPrefab.ClickingEnabled = isActive;
        webViewPrefab.HoveringEnabled = isActive;
        webViewPrefab.ScrollingEnabled = isActive;

        isWebviewActive = isActive;
    }
}
