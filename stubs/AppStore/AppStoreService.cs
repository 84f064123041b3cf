// Replacement of the app-store service: an ASP.NET Core server on localhost answering JSON-RPC 2.0
// over HTTP POST and a WebSocket subscription at /ws. Its state is in memory, seeded from
// appstore-data.json, and every answer is computed from what it was sent. The `notify` method plays
// the apps' side: it pushes its params as a subscription message to every subscriber.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class RpcError : Exception
{
    public int Code { get; }
    public RpcError(int code, string message) : base(message) { Code = code; }
}

public class WorkspaceState
{
    public string Id, Name;
    public List<string> RunningApps = new();
    public List<JsonNode> WindowStates = new();
}

public class AppStore
{
    readonly Dictionary<WebSocket, (long Number, SemaphoreSlim Lock)> subscribers = new();
    long nextSubscription;
    public JsonArray Apps { get; private set; }
    public HashSet<string> Installed { get; } = new();
    public HashSet<string> Updated { get; } = new();
    public List<WorkspaceState> Workspaces { get; } = new();
    public List<string> Calls { get; } = new();

    public AppStore(string dataFile) { Load(dataFile); }

    /// <summary>Back to what the data file holds; the subscribers stay.</summary>
    public void Load(string dataFile)
    {
        lock (this)
        {
            JsonNode data = JsonNode.Parse(File.ReadAllText(dataFile));
            Apps = data["apps"].AsArray();
            Installed.Clear();
            Updated.Clear();
            Calls.Clear();
            Workspaces.Clear();
            Workspaces.AddRange(data["workspaces"].AsArray().Select(w => new WorkspaceState { Id = (string)w["id"], Name = (string)w["name"] }));
        }
    }

    public JsonNode Handle(string method, JsonNode p)
    {
        if (method == "notify") return new JsonObject { ["sent"] = Notify(p) };
        lock (this)
        {
            Calls.Add(method);
            switch (method)
            {
                case "appstore_get_published_apps":
                    return new JsonObject { ["apps"] = Apps.DeepClone() };
                case "app_install":
                    return Status(App(p), Installed, "installed");
                case "app_update":
                {
                    string id = App(p);
                    if (!Installed.Contains(id)) throw new RpcError(-32000, $"app {id} is not installed");
                    return Status(id, Updated, "updated");
                }
                case "app_start":
                {
                    string id = App(p);
                    WorkspaceState workspace = Workspace((string)p["app"]["workspace_id"]);
                    if (!workspace.RunningApps.Contains(id)) workspace.RunningApps.Add(id);
                    return new JsonObject { ["id"] = id, ["workspace_id"] = workspace.Id, ["status"] = "running" };
                }
                case "app_stop_all_apps":
                {
                    var stopped = new JsonArray(Workspaces.SelectMany(w => w.RunningApps).Select(id => (JsonNode)id).ToArray());
                    Workspaces.ForEach(w => w.RunningApps.Clear());
                    return new JsonObject { ["stopped"] = stopped };
                }
                case "app_get_workspaces":
                    return new JsonObject
                    {
                        ["workspaces"] = new JsonArray(Workspaces.Select(w => (JsonNode)new JsonObject
                        {
                            ["id"] = w.Id,
                            ["name"] = w.Name,
                            ["running_apps"] = new JsonArray(w.RunningApps.Select(a => (JsonNode)a).ToArray()),
                            ["window_states"] = new JsonArray(w.WindowStates.Select(s => s.DeepClone()).ToArray())
                        }).ToArray())
                    };
                case "app_update_state":
                {
                    JsonNode state = p?["app"] ?? throw new RpcError(-32602, "missing app");
                    WorkspaceState workspace = Workspace((string)state["workspace_id"]);
                    string guid = (string)state["settings"]?["guid"];
                    workspace.WindowStates.RemoveAll(s => guid != null && (string)s["settings"]?["guid"] == guid);
                    workspace.WindowStates.Add(state.DeepClone());
                    return new JsonObject { ["id"] = (string)state["id"], ["status"] = "saved" };
                }
                default:
                    throw new RpcError(-32601, $"Method not found: {method}");
            }
        }
    }

    string App(JsonNode p)
    {
        string id = (string)p?["app"]?["id"];
        if (!Apps.Any(a => (string)a["id"] == id)) throw new RpcError(-32602, $"unknown app id: {id}");
        return id;
    }

    WorkspaceState Workspace(string id) =>
        Workspaces.FirstOrDefault(w => w.Id == id) ?? throw new RpcError(-32602, $"unknown workspace id: {id}");

    static JsonObject Status(string id, HashSet<string> set, string status)
    {
        set.Add(id);
        return new JsonObject { ["id"] = id, ["status"] = status };
    }

    /// <summary>Notifications share the socket's send lock with its replies, so no two sends overlap.</summary>
    public long Subscribe(WebSocket socket, SemaphoreSlim sendLock)
    {
        lock (this) Calls.Add("subscribe");
        lock (subscribers) return (subscribers[socket] = (++nextSubscription, sendLock)).Number;
    }

    public void Unsubscribe(WebSocket socket)
    {
        lock (subscribers) subscribers.Remove(socket);
    }

    /// <summary>A JSON string is sent as it is, as raw text; anything else goes in a subscription message.</summary>
    int Notify(JsonNode result)
    {
        List<KeyValuePair<WebSocket, (long Number, SemaphoreSlim Lock)>> targets;
        lock (subscribers) targets = subscribers.ToList();
        foreach (var (socket, (number, sendLock)) in targets)
        {
            string text = result is JsonValue v && v.TryGetValue(out string raw) ? raw : new JsonObject
            {
                ["jsonrpc"] = "2.0",
                ["method"] = "subscription",
                ["params"] = new JsonObject { ["subscription"] = number, ["result"] = result?.DeepClone() }
            }.ToJsonString();
            Send(socket, sendLock, text).Wait();
        }
        return targets.Count;
    }

    public static async Task Send(WebSocket socket, SemaphoreSlim sendLock, string text)
    {
        await sendLock.WaitAsync();
        try { await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None); }
        catch (Exception) { }
        finally { sendLock.Release(); }
    }
}

public class AppStoreService : IAsyncDisposable
{
    readonly WebApplication app;
    readonly List<WebSocket> sockets = new();
    public AppStore Store { get; }
    public static string DataFile => Path.Combine(AppContext.BaseDirectory, "appstore-data.json");

    AppStoreService(string url, AppStore store)
    {
        Store = store;
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(1));
        app = builder.Build();
        app.UseWebSockets();
        app.MapPost("/", HandleRpc);
        app.Map("/ws", HandleSocket);
        // A stopped service drops its connections without a closing handshake.
        app.Lifetime.ApplicationStopping.Register(() =>
        {
            lock (sockets) sockets.ForEach(s => s.Abort());
        });
    }

    public static async Task<AppStoreService> StartAsync(string url, AppStore store = null)
    {
        var service = new AppStoreService(url, store ?? new AppStore(DataFile));
        await service.app.StartAsync();
        return service;
    }

    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    /// <summary>Ends every open WebSocket with a closing handshake, as a service that closes a connection does.</summary>
    public void CloseSockets()
    {
        lock (sockets) sockets.ForEach(s => s.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "closed by the service", CancellationToken.None).Wait());
    }

    async Task HandleRpc(HttpContext context)
    {
        var response = new JsonObject { ["jsonrpc"] = "2.0" };
        try
        {
            JsonNode request = await JsonNode.ParseAsync(context.Request.Body);
            response["id"] = request["id"]?.DeepClone();
            response["result"] = new JsonObject { ["data"] = Store.Handle((string)request["method"], request["params"]) };
        }
        catch (RpcError e)
        {
            response["error"] = new JsonObject { ["code"] = e.Code, ["message"] = e.Message };
        }
        catch (System.Text.Json.JsonException e)
        {
            response["error"] = new JsonObject { ["code"] = -32700, ["message"] = e.Message };
        }
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(response.ToJsonString());
    }

    async Task HandleSocket(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = 400;
            return;
        }
        using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
        lock (sockets) sockets.Add(socket);
        var sendLock = new SemaphoreSlim(1);
        var buffer = new byte[4096];
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult received = await socket.ReceiveAsync(buffer, context.RequestAborted);
                if (received.MessageType == WebSocketMessageType.Close) break;
                JsonNode request = JsonNode.Parse(Encoding.UTF8.GetString(buffer, 0, received.Count));
                var reply = new JsonObject { ["jsonrpc"] = "2.0", ["id"] = request["id"]?.DeepClone() };
                if ((string)request["method"] == "subscribe") reply["result"] = Store.Subscribe(socket, sendLock);
                else reply["error"] = new JsonObject { ["code"] = -32601, ["message"] = "Method not found" };
                await AppStore.Send(socket, sendLock, reply.ToJsonString());
            }
        }
        catch (Exception) { }
        finally
        {
            Store.Unsubscribe(socket);
            lock (sockets) sockets.Remove(socket);
        }
    }

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }
}
