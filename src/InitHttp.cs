/*
 * Drives startup against the backend. After a one-second pause it connects the WebSocket client to
 * the configured address, sends a subscribe message, then fetches the published apps. The app list
 * is walked twice, first to install and then to update container apps whose names contain
 * "Portfolio", with each call awaited before the next. The update pass then loads saved
 * workspaces, fetches the workspace list and starts the Portfolio apps in the first workspace. The
 * raw app list, sorted workspaces, portfolioId, currentApp and appInstallationStates are kept on
 * the component along the way.
 */
using UnityEngine;
using System.Threading.Tasks;
using System.Text.Json;
using System.Collections.Generic;
using System;
using System.Linq;

public class InitHttp : MonoBehaviour
{
    /// <summary>
    /// Found by tag in Start; UpdateApp and StartApp reach other controllers through it.
    /// </summary>
    private GameManager gameManager;
    public HttpRequestNode httpRequestNode;
    /// <summary>
    /// Not assigned in this class; Start uses it directly, so it must be set before Start runs.
    /// </summary>
    public WebSocketClient _webSocketClient;
    /// <summary>
    /// Goes from Installing to Installed, then from Updating to Updated, as each call reports
    /// success, or to Failed when a pass throws; it reflects only the latest app handled.
    /// </summary>
    public AppInstallationStates appInstallationStates;
    /// <summary>
    /// Filled and sorted by GetAllWorkspace; StartApp reads the first entry.
    /// </summary>
    public List<Workspace> workspaces;
    /// <summary>
    /// The data element of the appstore_get_published_apps response, stored by both passes and read
    /// again by StartApp.
    /// </summary>
    public JsonElement jsonPublishedApps;
    public string portfolioId;
    public string currentApp;

    /// <summary>
    /// Each step awaits the one before it: the subscribe message is sent only after the connection
    /// completes, and apps are fetched only after that message is sent. An exception anywhere ends
    /// the chain at that step.
    /// </summary>
    private async void Start()
    {
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        httpRequestNode = GetComponent<HttpRequestNode>();

        // enable subscription
        await Task.Delay(1000);

        string url = Configuration.Instance.GetConfig().WebSocketServerAddress;
        await _webSocketClient.ConnectAsync(url);

        var subscriptionRequest = new
        {
            jsonrpc = "2.0",
            method = "subscribe",  // WebSocket subscription method
            id = Guid.NewGuid(),  // Unique ID for subscription
            @params = new
            {
                traceparent = "Initialize Subscription"
            }
        };


        // Default serializer options keep member names as written, so the message carries jsonrpc,
        // method, id and params.
        await _webSocketClient.SendMessageAsync(JsonSerializer.Serialize(subscriptionRequest));

        await GetHttpPublishedApps();
    }
    // Call Http request to get published apps
    async Task GetHttpPublishedApps()
    {
        // Http request to list all published apps
        // Wait while completing request
        JsonRpcResponse publishedAppsResponse = await httpRequestNode.SendJsonRpcRequestAsync("appstore_get_published_apps");

        // The request above throws on transport or parse failure, so this line runs only with a
        // matching response. Both passes below receive its Result.Data, and the install pass
        // finishes before the update pass starts.
        Debug.Log(" appstore_get_published_apps: " + JsonSerializer.Serialize(publishedAppsResponse) + " \n");

        // install each app
        await InstallApp(publishedAppsResponse.Result.Data);
        // update each app
        await UpdateApp(publishedAppsResponse.Result.Data);
    }
    /// <summary>
    /// Walks every app that has app_config.container and a name containing "Portfolio". It records
    /// the app as currentApp and, unless its identifier is "portfolio", as portfolioId; when
    /// container is true it sends app_install and waits before moving on. With two such apps,
    /// currentApp ends as the second app's name.
    /// </summary>
    public async Task InstallApp(JsonElement response)
    {
        // Store in local json response
        jsonPublishedApps = response;

        // Install each app and update
        try
        {
            Debug.Log("getting a container app...\n");

            // Without an apps array nothing further happens and the state is unchanged.
            if (response.TryGetProperty("apps", out JsonElement apps))
            {
                foreach (var app in apps.EnumerateArray())
                {
                    if (app.TryGetProperty("app_config", out JsonElement app_config))
                    {
                        // Gets is container
                        if (app_config.TryGetProperty("container", out JsonElement container))
                        {
                            // Get the app id of the container app
                            string app_id = app.GetProperty("id").GetString();

                            string app_name = app.GetProperty("name").GetString();

                            if (app_name.Contains("Portfolio"))
                            {
                                currentApp = app_name;

                                if (app.GetProperty("identifier").GetString() != "portfolio")
                                {
                                    portfolioId = app_id;
                                }
                                // GetBoolean throws unless container is a JSON true or false.
                                if (container.GetBoolean())
                                {
                                    // Install app
                                    var installAppPayload = new InstallAppPayload
                                    {
                                        App = new InstallApp
                                        {
                                            Id = app_id,
                                            Traceparent = Guid.NewGuid().ToString()
                                        }
                                    };

                                    Debug.Log(httpRequestNode._appstoreApiUrl + " " + app_id + " " + app_name + " installing container. \n");
                                    appInstallationStates = AppInstallationStates.Installing;

                                    Debug.Log("install app payload: " + JsonSerializer.Serialize(installAppPayload) + " \n");

                                    // Http request to install an app
                                    // Wait while completing request
                                    JsonRpcResponse appResInstall =
                                        await httpRequestNode.SendJsonRpcRequestAsync
                                        ("app_install", installAppPayload);

                                    Debug.Log("app_install: " + JsonSerializer.Serialize(appResInstall) + " \n");

                                    JsonElement appObj = appResInstall.Result.Data;

                                    var appStatus = appObj.GetProperty("status").GetString();

                                    // Any other status leaves the state at Installing.
                                    if (appStatus == "installed")
                                    {
                                        Debug.Log("App installed successfully.");
                                        appInstallationStates = AppInstallationStates.Installed;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            appInstallationStates = AppInstallationStates.Failed;
            Debug.LogError("Error app_install: Maximum retries reached and unable to connect to the server. Click Restart to try again. \n " + e.Message + " \n");
            // Rethrowing stops GetHttpPublishedApps, so the update pass does not run.
            throw;
        }
    }
    /// <summary>
    /// Works like InstallApp, but portfolioId is taken from any app with a container field, and
    /// only container apps named with "Portfolio" are updated. Once the loop ends, it loads saved
    /// workspaces and continues into GetAllWorkspace, which starts the apps.
    /// </summary>
    async Task UpdateApp(JsonElement response)
    {
        // Store in local json response
        jsonPublishedApps = response;

        // Install each app and update
        try
        {
            Debug.Log("getting a container app...\n");

            if (response.TryGetProperty("apps", out JsonElement apps))
            {
                foreach (var app in apps.EnumerateArray())
                {
                    if (app.TryGetProperty("app_config", out JsonElement app_config))
                    {
                        // Gets is container
                        if (app_config.TryGetProperty("container", out JsonElement container))
                        {
                            // Get the app id of the container app
                            string app_id = app.GetProperty("id").GetString();

                            string app_name = app.GetProperty("name").GetString();

                            // This check ignores the name, so portfolioId ends as the id of the
                            // last app with a container field whose identifier is not "portfolio".
                            // For apps A (identifier "x") then B (identifier "portfolio"), it is
                            // A's id.
                            if (app.GetProperty("identifier").GetString() != "portfolio")
                            {
                                portfolioId = app_id;
                            }
                            if (container.GetBoolean() && app_name.Contains("Portfolio"))
                            {
                                currentApp = app_name;

                                // Update app
                                var updatePayload = new UpdateAppPayload
                                {
                                    App = new UpdateApp
                                    {
                                        Id = app_id,
                                        Traceparent = Guid.NewGuid().ToString()
                                    }
                                };

                                Debug.Log(app_id + " " + app_name + " updating container. \n");
                                appInstallationStates = AppInstallationStates.Updating;

                                // Http request to update an app
                                // Wait while completing request
                                JsonRpcResponse appResUpdate = await httpRequestNode.SendJsonRpcRequestAsync("app_update", updatePayload);
                                JsonElement appObj = appResUpdate.Result.Data;

                                var appStatus = appObj.GetProperty("status").GetString();

                                // Any other status leaves the state at Updating.
                                if (appStatus == "updated")
                                {
                                    Debug.Log("App updated successfully.");
                                    appInstallationStates = AppInstallationStates.Updated;
                                }
                            }
                        }
                    }
                }
                // Runs after every update has finished and only when an apps array exists; the
                // call is not awaited.
                gameManager.persistencyManager.loadWindowController.LoadWorkspacesWithApps();
                // Awaited inside the try, so a failure while fetching workspaces or starting apps
                // also sets Failed and rethrows.
                await GetAllWorkspace(true);
            }
        }
        catch (Exception e)
        {
            appInstallationStates = AppInstallationStates.Failed;
            Debug.LogWarning("Error app_update: Maximum retries reached and unable to connect to the server. Click Restart to try again. \n " + e.Message + " \n");
            throw;
        }
    }

    /// <summary>
    /// Asks for all workspaces and sorts them; with isInitHttp true it goes on to StartApp, which
    /// is how UpdateApp calls it at startup.
    /// </summary>
    public async Task GetAllWorkspace(bool isInitHttp = true)
    {
        var getWorkspacePayload = new GetWorkspacePayload()
        {
            Workspace = new GetWorkspace
            {
                Traceparent = Guid.NewGuid().ToString(),
            }
        };
        JsonRpcResponse response = await httpRequestNode.SendJsonRpcRequestAsync("app_get_workspaces", getWorkspacePayload);
        // Assuming 'workspaces' is your List<Workspace>
        workspaces = Workspace.GetWorkspaces(response.Result.Data);
        // Guid.Parse throws a FormatException for an id that is not a GUID; sorting by Guid gives
        // StartApp the same first workspace each time, the one with the lowest id.
        workspaces = workspaces.OrderBy(w => Guid.Parse(w.Id)).ToList();

        Debug.Log(JsonSerializer.Serialize(response) + "\n");

        if (isInitHttp)
        {
            await StartApp(true);
        }
    }

    /// <summary>
    /// Starts every app with an app_config.container field whose name contains "Portfolio" in the
    /// first sorted workspace, whatever container's value, and then sets its buttons. Each start is
    /// awaited before the next.
    /// </summary>
    public async Task StartApp(bool isInitialize = true)
    {
        string workspaceId = "";

        // workspaceId is always empty here, so it always comes from workspaces[0]; an empty list
        // throws ArgumentOutOfRangeException.
        if (workspaceId == "")
        {
            workspaceId = workspaces[0].Id;
        }

        if (jsonPublishedApps.TryGetProperty("apps", out JsonElement apps))
        {
            foreach (var app in apps.EnumerateArray())
            {

                if (app.TryGetProperty("app_config", out JsonElement app_config)
                    && app_config.TryGetProperty("container", out JsonElement container)
                    )
                {
                    string name = app.GetProperty("name").GetString();

                    string id = app.GetProperty("id").GetString();

                    // title, type, visible and icon must be present with the right JSON kinds or
                    // these calls throw; url is optional and stays empty when absent.
                    string title = app_config.GetProperty("title").GetString();
                    string type = app_config.GetProperty("type").GetString();
                    string url = "";
                    bool iscontainer = container.GetBoolean();
                    if (app_config.TryGetProperty("url", out JsonElement urlProperty))
                    {
                        url = urlProperty.GetString();
                    }
                    bool visible = app_config.GetProperty("visible").GetBoolean();
                    string icon = app.GetProperty("icon").GetString();

                    if (name.Contains("Portfolio"))
                    {
                        var startappPayload = new StartAppPayload
                        {
                            App = new StartApp
                            {
                                Id = id,
                                WorkspaceId = workspaceId,
                                Traceparent = Guid.NewGuid().ToString(),
                            }
                        };

                        var startappResp = await httpRequestNode.SendJsonRpcRequestAsync("app_start", startappPayload);

                        // Runs once app_start returns, whatever the response holds.
                        gameManager.containerAppsController.SetButtons(id, name, url);

                        Debug.Log("startappresp " + JsonSerializer.Serialize(startappResp) + "\n");
                    }
                }
            }
        }
    }
}
