/*
 * Integration tests that boot the scene with World.Start and check start-up, connection retry, a
 * refused install, quitting and first-run settings, mostly by reading the calls and state recorded
 * in the service's store. Work that must run inside the scene goes through Host.OnFrameThread, and
 * RunUntil then pumps frames until its task or log line appears, because the scene only advances
 * as frames are pumped. The settings test calls no Start: it points HOME at a new temporary
 * directory and builds its own Configuration.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using static World;

public class StartupTests
{
    [Fact]
    public void StartUpSubscribesInstallsUpdatesStartsAppsInFirstWorkspaceAndSetsButton()
    {
        GameManager gameManager = Start();
        // The window loader's workspace request is not awaited by start-up, so it may still be on its way.
        RunUntil(() => { lock (Store) return Store.Calls.Count(c => c == "app_get_workspaces") == 2; });

        // Snapshot the call list once so the filtering and counting below see one sequence while
        // background requests may still append to it.
        string[] calls = Store.Calls.ToArray();
        string[] order = { "subscribe", "appstore_get_published_apps", "app_install", "app_update", "app_start" };
        // Where keeps only these five names, so equality checks their relative order and that each
        // happened exactly once, while interleaved calls such as the workspace fetches are
        // ignored.
        Assert.Equal(order, calls.Where(order.Contains));
        Assert.Equal(2, calls.Count(c => c == "app_get_workspaces"));
        Assert.Equal(AppInstallationStates.Updated, gameManager.initHttp.appInstallationStates);
        Assert.Contains(AppId, Store.Installed);
        Assert.Contains(AppId, Store.Updated);
        // The data file lists the workspaces out of GUID order; the first by GUID is used.
        Assert.Equal("0b7e4c2a-91d3-4e6f-b5a8-2c9d1e3f4a50", gameManager.initHttp.workspaces[0].Id);
        // The saved first workspace lists exactly one running app, the installed one.
        Assert.Equal(new[] { AppId }, SavedWorkspace(gameManager).RunningApps);
        // Start has already waited for AppButton to exist, so this checks that it carries a Button
        // component.
        Assert.NotNull(AppButton.GetComponent<UnityEngine.UI.Button>());
    }

    [Fact]
    public void WithoutServiceTheWebSocketRetriesWithGrowingDelaysAndHttpFailureIsLogged()
    {
        // The shared Config is changed in place, so the original addresses are kept here and
        // restored in finally for the tests that follow.
        Config config = Configuration.Instance.GetConfig();
        (string api, string socket) = (config.AppstoreApiUrl, config.WebSocketServerAddress);
        // A port just released by FreePort has no listener, so both the HTTP and the WebSocket
        // connections are refused.
        int port = FreePort();
        config.AppstoreApiUrl = $"http://localhost:{port}/";
        config.WebSocketServerAddress = $"ws://localhost:{port}/ws";
        try
        {
            // No wait for start-up, since the app button never appears without a service.
            Start(waitForStartup: false);
            // The 2-second retry, awaited with a 15 s limit, shows the delay grows; the 1-second
            // retry must already have been logged.
            RunUntil(() => Logs.Contains("Retrying in 2 seconds..."), 15);
            Assert.Contains("Retrying in 1 seconds...", Logs);

            var node = UnityEngine.Object.FindFirstObjectByType<HttpRequestNode>();
            Task<JsonRpcResponse> request = null;
            // The request starts on the frame thread, and frames are then pumped until its task
            // finishes.
            Host.OnFrameThread(() => request = node.SendJsonRpcRequestAsync("appstore_get_published_apps"));
            RunUntil(() => request.IsCompleted);
            Assert.True(request.IsFaulted);
            Assert.Contains(Logs, l => l.StartsWith("HTTP Request failed"));

            // A 2xx answer that is no JSON-RPC response fails the caller too, instead of leaving it waiting.
            using var listener = new System.Net.HttpListener();
            listener.Prefixes.Add($"http://localhost:{FreePort()}/");
            listener.Start();
            // The continuation is discarded; it answers the first request with a 2xx body that is
            // plain text rather than JSON-RPC.
            _ = listener.GetContextAsync().ContinueWith(t => t.Result.Response.Close("ok"u8.ToArray(), false));
            // Points the existing node straight at the listener; Prefixes.Single() is the one
            // prefix added above.
            node._appstoreApiUrl = listener.Prefixes.Single();
            Host.OnFrameThread(() => request = node.SendJsonRpcRequestAsync("appstore_get_published_apps"));
            RunUntil(() => request.IsCompleted);
            Assert.True(request.IsFaulted);
        }
        finally
        {
            (config.AppstoreApiUrl, config.WebSocketServerAddress) = (api, socket);
        }
    }

    [Fact]
    public void InstallRefusedByServiceLeavesStateFailed()
    {
        GameManager gameManager = Start();
        // A published-apps shaped result holding one container app, which the service refuses to
        // install.
        JsonElement apps = JsonDocument.Parse(
            "{\"apps\":[{\"id\":\"no-such-app\",\"name\":\"Portfolio Ghost\",\"identifier\":\"ghost\",\"app_config\":{\"container\":true}}]}").RootElement;

        Task install = null;
        Host.OnFrameThread(() => install = gameManager.initHttp.InstallApp(apps));
        RunUntil(() => install.IsCompleted);

        // The refusal surfaces both as a faulted task and as the Failed installation state.
        Assert.True(install.IsFaulted);
        Assert.Equal(AppInstallationStates.Failed, gameManager.initHttp.appInstallationStates);
    }

    [Fact]
    public void QuitStopsAllAppsWaitsAndThenQuits()
    {
        Start();
        var clock = Stopwatch.StartNew();

        // Quit is only requested here; the assertion right after shows the quit does not happen
        // within this call.
        Host.OnFrameThread(Application.Quit);
        Assert.False(Host.HasQuit);
        RunUntil(() => Host.HasQuit);

        // At least 1.5 s pass between the request and the actual quit.
        Assert.True(clock.Elapsed.TotalSeconds >= 1.5);
        Assert.Contains("app_stop_all_apps", Store.Calls);
        // Afterwards no stored workspace lists any running app.
        Assert.Empty(Store.Workspaces.SelectMany(w => w.RunningApps));
    }

    [Fact]
    public void SettingsFirstRunCopiesDefaultGettersFillEnvironmentAndUpdateWritesFile()
    {
        string bundled = File.ReadAllText(BundledConfig);
        string home = Directory.CreateTempSubdirectory("home").FullName;
        string previousHome = System.Environment.GetEnvironmentVariable("HOME");
        // An empty HOME means the new Configuration finds no settings file and takes the first-run
        // path; the old value is restored in finally.
        System.Environment.SetEnvironmentVariable("HOME", home);
        try
        {
            // The non-public constructor is invoked directly to get a fresh instance that reads
            // the new HOME, instead of the shared Configuration.Instance.
            var configuration = (Configuration)Activator.CreateInstance(typeof(Configuration), true);
            string file = Path.Combine(home, "appstore", "AppStorage", "config.json");
            // First run copies the bundled file unchanged into the settings path under HOME.
            Assert.Equal(bundled, File.ReadAllText(file));
            Assert.Equal(global::Environment.Production, configuration.GetEnvironment());
            Assert.Equal("http://localhost:5710/releases/production/desktop", configuration.GetReleaseUrl());
            Assert.Equal("1.0.0", configuration.GetAppVersion());
            // A version is returned without an argument, but asking for staging yields null rather
            // than an exception.
            Assert.Null(configuration.GetAppVersion("staging"));

            Config config = configuration.GetConfig();
            config.Environment = "Staging";
            // With Analytics removed, GetAnalyticsConfig below still returns a value, one with
            // Enabled false.
            config.Analytics = null;
            configuration.UpdateConfig(config);
            Assert.Equal(global::Environment.Staging, configuration.GetEnvironment());
            Assert.False(configuration.GetAnalyticsConfig().Enabled);
            // The written file uses a lower-case key and a space after the colon.
            Assert.Contains("\"environment\": \"Staging\"", File.ReadAllText(file));

            // GetConfig returned the object GetEnvironment reads, so changing it without
            // UpdateConfig is enough to make the unknown name throw.
            config.Environment = "qa";
            Assert.Throws<ArgumentException>(() => configuration.GetEnvironment());
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("HOME", previousHome);
        }
    }
}
