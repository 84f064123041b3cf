/*
 * Shared harness for every test class: a static constructor writes a settings file with the
 * service's free port into a temporary home and starts the service, and helpers then rebuild the
 * scene, pump frames and drive input. Tests run one at a time because they share the service and
 * its store, the scene, the log queue and the native trackpad values. The input helpers set device
 * state and then pump at least one frame, so the scene's per-frame code sees the change before the
 * next step.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the real scene through MainScene on the engine stand-in, against the app-store replacement
/// on a free loopback port; settings are written under a temporary home before Configuration is
/// first read. Devices are driven as a user would.
/// </summary>
public static class World
{
    /// <summary>
    /// Native trackpad plugin entry points; Start resets all three deltas to zero before each test.
    /// </summary>
    [DllImport("UnityTrackpadPlugin")] public static extern void SetMagnificationDelta(float value);
    [DllImport("UnityTrackpadPlugin")] public static extern void SetPanDelta(float x, float y);
    [DllImport("UnityTrackpadPlugin")] public static extern void SetMouseScrollDeltaY(float value);
    [DllImport("UnityTrackpadPlugin")] public static extern bool IsTrackpadPluginRunning();

    /// <summary>
    /// Id of the app that start-up is expected to install and start.
    /// </summary>
    public const string AppId = "5d1c7f4e-2b9a-4c1e-9a57-3f6e8b2d4a10";
    public static readonly string Url;
    public static AppStoreService Service;
    /// <summary>
    /// Every Unity log message, from any thread, is queued by the handler registered in the static
    /// constructor; each Start clears it.
    /// </summary>
    public static readonly ConcurrentQueue<string> Logs = new();

    static World()
    {
        // HOME is set before anything reads Configuration, so its settings file is looked up under
        // the temporary directory.
        string home = Directory.CreateTempSubdirectory("home").FullName;
        System.Environment.SetEnvironmentVariable("HOME", home);
        Url = $"http://localhost:{FreePort()}";
        string settings = Path.Combine(home, "appstore", "AppStorage");
        Directory.CreateDirectory(settings);
        // Both the HTTP and the WebSocket base addresses of the bundled file are pointed at the
        // chosen port; the ws form comes from replacing http in Url.
        File.WriteAllText(Path.Combine(settings, "config.json"),
            File.ReadAllText(BundledConfig).Replace("http://localhost:5710", Url).Replace("ws://localhost:5710", Url.Replace("http", "ws")));
        // Touching Instance here makes Configuration load this file before any test runs.
        _ = Configuration.Instance;
        // Blocks until the service has started, so it is listening before the first test.
        Service = AppStoreService.StartAsync(Url).Result;
        Application.logMessageReceivedThreaded += (message, _, _) => Logs.Enqueue(message);
    }

    public static string BundledConfig => Path.Combine(AppContext.BaseDirectory, "Resources", "Config", "config.json");
    public static AppStore Store => Service.Store;

    public static int FreePort()
    {
        // Binding to port 0 makes the OS pick a free port; it is read back and the listener
        // stopped so the caller can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>A fresh scene (and by default a fresh service state), run until start-up has set the app button.</summary>
    public static GameManager Start(bool waitForStartup = true, bool resetStore = true)
    {
        // The previous scene's client is told not to reconnect and is disconnected before its
        // objects are cleared.
        var client = UnityEngine.Object.FindFirstObjectByType<WebSocketClient>();
        client?.SetAutoReconnect(false);
        client?.Disconnect();
        Host.ClearScene();
        // Nothing starts a request once the scene is gone; one still on its way must not reach the next test's store.
        SpinWait.SpinUntil(() => Host.RequestsInFlight == 0, 5000);
        // By default the store is reloaded from its data file, undoing the previous test's
        // changes.
        if (resetStore) Store.Load(AppStoreService.DataFile);
        SetMagnificationDelta(0);
        SetPanDelta(0, 0);
        SetMouseScrollDeltaY(0);
        Logs.Clear();
        // Runs the Start methods found in MainScene's assembly, which brings up the new scene.
        Host.RunStartMethods(typeof(MainScene).Assembly);
        if (waitForStartup) RunUntil(() => AppButton != null);
        // The GameManager comes from the object tagged GameManager in the new scene.
        return GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
    }

    /// <summary>
    /// Found by hierarchy path and name; null until start-up creates it.
    /// </summary>
    public static GameObject AppButton => GameObject.Find("Scene/ContainerApps/Portfolio Tracker");

    public static void RunUntil(Func<bool> done, double seconds = 10)
    {
        var clock = Stopwatch.StartNew();
        // The condition is checked before each frame, so one that is already true costs no frame;
        // otherwise it fails with timed out after the given seconds.
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
            Frames(1);
        }
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Host.Frame();
            // The 1 ms sleep gives background threads, such as request and socket tasks, time
            // between frames.
            Thread.Sleep(1);
        }
    }

    public static void Click(GameObject target) => Host.OnFrameThread(() => ExecuteEvents.Click(target));

    public static void EndEdit(WindowEntity window, string text) =>
        Host.OnFrameThread(() => ExecuteEvents.EndEdit(window.headerEntity.title.gameObject, text));

    public static WindowEntity OpenWindow()
    {
        // windows is the live list, so its count is read before the click and compared after two
        // frames.
        var windows = GameObject.FindWithTag("GameManager").GetComponent<InstantiateWindowController>().windows;
        int count = windows.Count;
        Click(AppButton);
        Frames(2);
        Assert.Equal(count + 1, windows.Count);
        return windows.Last();
    }

    /// <summary>The pixel where the main camera sees a world point (60 degree field of view, 1920x1080).</summary>
    public static void PointAt(Vector3 world)
    {
        Vector3 d = world - Camera.main.transform.position;
        // Tangent of 30 degrees, half the vertical field of view.
        float tan = MathF.Tan(MathF.PI / 6);
        // A point straight ahead of the camera (d.x = d.y = 0) maps to (960, 540); one with d.y
        // equal to d.z times tan maps to y = 1080, the top edge.
        Mouse.current.position.Set(new Vector2((d.x / (d.z * tan * 1920f / 1080f) + 1) / 2 * 1920, (d.y / (d.z * tan) + 1) / 2 * 1080));
    }

    public static void Left(bool down)
    {
        // The button state changes and one frame is pumped so the press or release is seen.
        Mouse.current.leftButton.Set(down);
        Frames(1);
    }

    public static void Key(KeyCode key)
    {
        // The key is held for exactly one frame, so it counts as a single press.
        Keyboard.current.Key(key).Set(true);
        Frames(1);
        Keyboard.current.Key(key).Set(false);
    }

    public static void Scroll(float y)
    {
        // The Input System wheel and the plugin's scroll value are both set for one frame, and the
        // plugin value is then zeroed.
        Mouse.current.scroll.Set(new Vector2(0, y));
        SetMouseScrollDeltaY(y);
        Frames(1);
        SetMouseScrollDeltaY(0);
    }

    /// <summary>A trackpad press on the window's header, away from its control buttons.</summary>
    public static void Select(WindowEntity window)
    {
        // The point six units left of the header centre is hovered for one frame before the press
        // and release.
        PointAt(window.headerEntity.transform.position + new Vector3(-6, 0, 0));
        Frames(1);
        Left(true);
        Left(false);
    }

    /// <summary>
    /// The stored workspace whose id matches the scene's first workspace.
    /// </summary>
    public static WorkspaceState SavedWorkspace(GameManager gameManager) =>
        Store.Workspaces.Single(w => w.Id == gameManager.initHttp.workspaces[0].Id);

    public static JsonElement? SavedSettings(GameManager gameManager, WindowEntity window)
    {
        lock (Store)
        {
            // The last stored entry with the window's guid is used, and it is reparsed so callers
            // get a copy that later store changes cannot alter.
            var state = SavedWorkspace(gameManager).WindowStates.LastOrDefault(s => (string)s["settings"]?["guid"] == window.windowSettings.guid);
            return state == null ? null : JsonDocument.Parse(state["settings"].ToJsonString()).RootElement;
        }
    }

    public static void Notify(object result) =>
        Store.Handle("notify", JsonSerializer.SerializeToNode(result));

    /// <summary>
    /// Compares by distance between the vectors, so small float drift on any axis passes.
    /// </summary>
    public static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
        Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, was {actual}");
}
