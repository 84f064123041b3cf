/*
 * Tests of how the WebSocket client handles pushed messages and how it reconnects. Messages are
 * pushed with Notify through the service's store, and frames are pumped until the scene reacts.
 * Most tests begin with StartWithActiveWindow, because the init, open_tab, search and close
 * actions act on the active window and its action windows. The last test closes the sockets and
 * then stops and restarts the service to observe retry delays and the final disconnect.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static World;

public class WebSocketTests
{
    /// <summary>
    /// The anonymous type's member names become the message's JSON keys; active true opens the tab
    /// and false closes it.
    /// </summary>
    static object OpenTab(bool active, string title = "Quote") => new
    {
        action = "open_tab", id = "tab-1", title, active,
        coordinates = new[] { 1f, 2f }, size = new[] { 0.5f, 0.5f, 1f }, content_resolution = new[] { 800, 600 },
        url = "http://localhost:5710/apps/quote"
    };

    /// <summary>
    /// Opens one window and selects it with a header press, returning only once the GameManager
    /// reports it as the active window.
    /// </summary>
    static (GameManager, WindowEntity) StartWithActiveWindow()
    {
        GameManager gameManager = Start();
        WindowEntity window = OpenWindow();
        Select(window);
        Assert.Same(window, gameManager.activeWindow);
        return (gameManager, window);
    }

    [Fact]
    public void NonJsonAndActionlessMessagesAreLoggedAndInitThenStoresItsIdOnActiveWindow()
    {
        var (_, window) = StartWithActiveWindow();

        // Each bad message is followed by a wait for its log line, so the next one is sent only
        // after the client has handled the previous one.
        Notify("not json");
        RunUntil(() => Logs.Any(l => l.StartsWith("Deserialization error")));
        // Valid JSON without an action ends in the receive loop's general error log, not the
        // deserialization one.
        Notify(new { id = "no-action" });
        RunUntil(() => Logs.Any(l => l.StartsWith("Unexpected error in WebSocket receive loop")));
        Notify(new { action = "init", id = "portfolio-7" });

        RunUntil(() => window.websocketId == "portfolio-7");

        // A message longer than the client's 1024-byte buffer is read whole.
        string longId = "portfolio-" + new string('7', 1500);
        Notify(new { action = "init", id = longId });
        RunUntil(() => window.websocketId == longId);
    }

    [Fact]
    public void ActiveActionOpensWindowAtPointerOnActivePlaneAndInactiveOneClosesIt()
    {
        var (gameManager, window) = StartWithActiveWindow();
        // The pointer is read on the active window's plane before any tab opens; the tab is
        // expected at this point plus its coordinates.
        Vector3 pointer = WindowHelper.GetMouseWorldOnPlane(window.transform.position.z, gameManager.cameraController.mainCamera);

        Notify(OpenTab(true));
        RunUntil(() => window.actionWindows.Count == 1);
        WindowEntity tab = window.actionWindows[0];
        Assert.Contains("Quote", tab.name);
        Assert.Equal("tab-1", tab.websocketId);
        // Coordinates [1, 2] become an x and y offset from the pointer, and z stays on the plane.
        AssertNear(pointer + new Vector3(1, 2, 0), tab.transform.position);
        Assert.Equal(new Vector3(0.5f, 0.5f, 1), tab.transform.localScale);
        Assert.Equal(new[] { 800, 600 }, tab.webviewController.contentResolution);
        // The web view loads the address asynchronously, so its Url is polled.
        RunUntil(() => tab.webviewController.webViewPrefab.WebView?.Url == "http://localhost:5710/apps/quote");

        Notify(OpenTab(false));
        // Unity's overloaded == makes a destroyed WindowEntity equal null, which is how its
        // destruction is detected.
        RunUntil(() => tab == null);
        // Removal from actionWindows is awaited separately from destruction.
        RunUntil(() => window.actionWindows.Count == 0);
    }

    [Fact]
    public void SearchClosesEveryActionWindowOfActiveWindow()
    {
        var (_, window) = StartWithActiveWindow();
        Notify(OpenTab(true, "Quote"));
        Notify(OpenTab(true, "Chart"));
        RunUntil(() => window.actionWindows.Count == 2);
        // Copying the list keeps the references after the window's own list is cleared.
        var tabs = window.actionWindows.ToList();

        Notify(new { action = "search" });

        RunUntil(() => tabs.All(t => t == null));
        RunUntil(() => window.actionWindows.Count == 0);
    }

    [Fact]
    public void CloseClosesActionWindowsAndActiveWindowSavedAsClosed()
    {
        var (gameManager, window) = StartWithActiveWindow();
        Notify(OpenTab(true));
        RunUntil(() => window.actionWindows.Count == 1);
        WindowEntity tab = window.actionWindows[0];

        Notify(new { action = "close" });

        // Both locals are captured by the lambda and compare equal to null once destroyed.
        RunUntil(() => window == null && tab == null);
        // SavedSettings still finds the destroyed window's entry by the guid held in its
        // windowSettings; isLoaded false marks it closed.
        RunUntil(() => SavedSettings(gameManager, window) is { } s && !s.GetProperty("isLoaded").GetBoolean());
    }

    [Fact]
    public void ClientReconnectsWithGrowingDelaysWhenServiceComesBackOrClosesAndStaysDisconnectedAfterDisconnect()
    {
        Start();
        // Closing the sockets from the service side makes the client reconnect, giving a second
        // success log.
        Service.CloseSockets();
        RunUntil(() => Logs.Count(l => l == "WebSocket connected successfully.") == 2);
        // The close was answered, so the service has let the old subscription go.
        RunUntil(() => (int)Store.Handle("notify", null)["sent"] == 0, 1);
        // Stopping the service entirely makes each connection attempt fail, so the retry delays
        // appear.
        Service.DisposeAsync().AsTask().Wait();
        try
        {
            RunUntil(() => Logs.Contains("Retrying in 2 seconds..."), 15);
            Assert.Contains("Retrying in 1 seconds...", Logs);
        }
        finally
        {
            // Restarts on the same Url with the existing store, inside finally so a failed
            // assertion never leaves later tests without a service.
            Service = AppStoreService.StartAsync(Url, Store).Result;
        }
        // 15 s because the retry delay may have grown while the service was down.
        RunUntil(() => Logs.Count(l => l == "WebSocket connected successfully.") == 3, 15);

        // After an explicit Disconnect the receive loop ends with an error log, and 30 more frames
        // bring no fourth connection.
        Host.OnFrameThread(UnityEngine.Object.FindFirstObjectByType<WebSocketClient>().Disconnect);
        RunUntil(() => Logs.Any(l => l.StartsWith("Unexpected error in WebSocket receive loop") || l.StartsWith("WebSocket error")));
        Frames(30);
        Assert.Equal(3, Logs.Count(l => l == "WebSocket connected successfully."));
    }
}
