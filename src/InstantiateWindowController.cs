using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Vuplex.WebView;

/// <summary>
/// Opens windows from the window prefab in the current workspace: app windows and the action
/// windows that apps ask for over the WebSocket.
/// </summary>
public class InstantiateWindowController : MonoBehaviour
{
    public GameObject windowPrefab;
    public List<WindowEntity> windows = new List<WindowEntity>();
    private readonly Dictionary<WindowType, int> windowIds = new Dictionary<WindowType, int>();
    private GameManager gameManager;

    void Awake()
    {
        gameManager = GetComponent<GameManager>();
    }

    /// <summary>
    /// A saved window opens where it was left with its title; a new one opens in front of the
    /// camera, each next one a step closer and lower, titled "{windowType} {id + 1}" with a new guid.
    /// </summary>
    public WindowEntity InstantiateWindow(string workspaceId, string appId, string url, WindowSettings saved = null)
    {
        int id = NextId(WindowType.App);
        string defaultTitle = $"{WindowType.App} {id + 1}";
        Vector3 position = saved != null
            ? ToVector3(saved.position)
            : gameManager.cameraController.transform.position + new Vector3(id * 2, -id * 2, 30 - id);
        Vector3 scale = saved != null ? ToVector3(saved.scale) : Vector3.one;
        WindowEntity window = CreateWindow(id, defaultTitle, saved?.title ?? defaultTitle, url, position, scale, false);
        window.SetWindowSettings(window, workspaceId, appId, saved?.guid ?? Guid.NewGuid().ToString(), saved?.contentResolution, url);
        return window;
    }

    /// <summary>
    /// Opens an action window named after its title and lists it in the active window's action
    /// windows; it completes once the window's web view is ready.
    /// </summary>
    public async Task InstantiateActionWindow(string title, Vector3 position, string websocketId, string url, bool isActionWindow, Vector3 scale, int[] contentResolution)
    {
        WindowEntity parentWindow = gameManager.activeWindow;
        WindowEntity window = CreateWindow(NextId(WindowType.App), title, title, url, position, scale, isActionWindow);
        window.websocketId = websocketId;
        window.parentPortfolio = parentWindow;
        window.webviewController.contentResolution = contentResolution;
        parentWindow.actionWindows.Add(window);
        await window.webviewController.webViewPrefab.WaitUntilInitialized();
    }

    /// <summary>
    /// Forgets the windows that have been closed, here and in every window's action windows.
    /// </summary>
    public void CleanUpActionWindows()
    {
        windows.RemoveAll(window => window == null);
        foreach (WindowEntity window in windows)
        {
            window.actionWindows.RemoveAll(actionWindow => actionWindow == null);
        }
    }

    private WindowEntity CreateWindow(int id, string objectName, string title, string url, Vector3 position, Vector3 scale, bool isActionWindow)
    {
        GameObject workspace = gameManager.workspaceController.currentWorkspace;
        GameObject windowObject = Instantiate(windowPrefab, workspace.transform);
        windowObject.name = objectName;
        windowObject.transform.position = position;
        windowObject.transform.localScale = scale;
        WindowEntity window = windowObject.GetComponent<WindowEntity>();
        window.id = id;
        window.isActionWindow = isActionWindow;
        window.workspaceEntity = workspace.GetComponent<WorkspaceEntity>();
        window.headerEntity.title.text = title;
        window.webviewController.GetComponent<WebViewPrefab>().InitialUrl = url;
        windowObject.SetActive(true);
        windows.Add(window);
        return window;
    }

    private int NextId(WindowType windowType)
    {
        windowIds.TryGetValue(windowType, out int id);
        windowIds[windowType] = id + 1;
        return id;
    }

    private static Vector3 ToVector3(float[] values)
    {
        return new Vector3(values[0], values[1], values[2]);
    }
}
