/*
 * Keeps a ClientWebSocket connection to a service that pushes JSON-RPC notifications, and turns
 * each notification into window actions. ConnectAsync blocks overlapping attempts with
 * _isConnecting, reuses or replaces the client, retries with capped exponential backoff, and once
 * connected starts ReceiveMessagesAsync as a thread-pool task. That loop reassembles text
 * messages, switches on the result's action, and hands scene work to UnityMainThreadDispatcher. A
 * close from the service or a socket error leads back into ConnectAsync while auto-reconnect is on
 * and Disconnect has not cancelled. SendMessageAsync reconnects once before giving up on a send.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using TMPro;

public class WebSocketClient : MonoBehaviour
{
    public GameManager gameManager;
    /// <summary>
    /// Replaced on reconnect, and read by both the main thread and the receive task.
    /// </summary>
    private ClientWebSocket _client;
    private Uri _serverUri;
    /// <summary>
    /// Shared by connect, send and receive calls; Disconnect cancels it, and the receive loop's
    /// catches check it before reconnecting.
    /// </summary>
    private CancellationTokenSource _cts;
    private InitHttp initHttp;
    /// <summary>
    /// Counts retries after the first attempt, not attempts in total.
    /// </summary>
    private int maxRetries = 10;
    /// <summary>
    /// Governs the reconnects started by the receive loop and by SendMessageAsync; ConnectAsync's
    /// own retry loop ignores it.
    /// </summary>
    private bool _autoReconnect = true;
    /// <summary>
    /// Set under the lock in ConnectAsync and cleared at each of its returns after that point.
    /// </summary>
    private bool _isConnecting = false;
    
    // Add backoff parameters
    private int _baseDelay = 1000; // Start with 1 second
    private int _maxDelay = 30000; // Maximum delay of 30 seconds
    
    void Awake()
    {
        // Called once from Awake, on the main thread, before any receive task calls Instance()
        // from a worker thread.
        UnityMainThreadDispatcher.Instance();
    }
    
    public async Task ConnectAsync(string serverAddress)
    {
        // Prevent multiple simultaneous connection attempts; the receive loop's worker thread and
        // the main thread can both get here, so the flag is checked and set under a lock.
        lock (this)
        {
            // A call that arrives while an attempt runs returns at once without waiting for it, so
            // the caller cannot tell whether the socket opened.
            if (_isConnecting)
            {
                Debug.Log("Connection attempt already in progress. Skipping.");
                return;
            }
            
            // Parsed before the flag is set, so a malformed address leaves later calls free to run.
            _serverUri = new Uri(serverAddress);
            _isConnecting = true;
        }
        
        // Create a new client if the existing one isn't valid; one that is closing can't connect again.
        if (_client == null || 
            _client.State == WebSocketState.Closed || 
            _client.State == WebSocketState.Aborted ||
            _client.State == WebSocketState.CloseReceived ||
            _client.State == WebSocketState.CloseSent)
        {
            _client = new ClientWebSocket();
            Debug.Log("Created new WebSocket client instance.");
        }
        else if (_client.State == WebSocketState.Open)
        {
            Debug.Log("WebSocket is already connected.");
            // Cleared here because this return skips the reset at the end.
            _isConnecting = false;
            return;
        }
        
        // A source cancelled by Disconnect would fail every new operation at once, so it is
        // replaced.
        if (_cts == null || _cts.IsCancellationRequested)
        {
            _cts = new CancellationTokenSource();
        }
        
        // Retry logic with exponential backoff
        int retryCount = 0;
        int delay = _baseDelay;
        bool connected = false;
        
        // Allows the first attempt plus maxRetries retries; with 10, the eleventh failure pushes
        // retryCount to 11 and the loop breaks, after 10 waits.
        while (!connected && retryCount <= maxRetries)
        {
            try
            {
                if (retryCount > 0)
                {
                    Debug.Log($"Attempting to reconnect... (Attempt {retryCount} of {maxRetries})");
                }
                
                // A cancelled _cts makes this throw, and that failure is counted like any other.
                await _client.ConnectAsync(_serverUri, _cts.Token);
                Debug.Log("WebSocket connected successfully.");
                connected = true;
                
                // Start listening for incoming messages
                _ = Task.Run(async () => await ReceiveMessagesAsync());
            }
            catch (Exception ex)
            {
                retryCount++;
                
                // Track WebSocket connection error
                try
                {
                    Debug.LogWarning($"{ex}: WebSocket connection attempt {retryCount} failed");
                }
                catch (Exception trackEx)
                {
                    Debug.LogError("Failed to track WebSocket connection error: " + trackEx.Message);
                }
                
                if (retryCount > maxRetries)
                {
                    Debug.LogError($"WebSocket connection failed after {maxRetries} attempts: {ex.Message}");
                    
                    // Track max retries exceeded
                    try
                    {
                        Debug.LogWarning($"WebSocketMaxRetriesExceeded: WebSocket connection failed after {maxRetries} attempts");
                    }
                    catch (Exception trackEx)
                    {
                        Debug.LogError("Failed to track WebSocket max retries error: " + trackEx.Message);
                    }
                    
                    break;
                }
                
                // Calculate exponential backoff delay
                delay = Math.Min(_maxDelay, _baseDelay * (int)Math.Pow(2, retryCount - 1));
                
                Debug.LogError($"WebSocket connection attempt {retryCount} failed: {ex.Message}");
                // Integer division, so a 1000 ms delay shows as 1.
                Debug.Log($"Retrying in {delay / 1000} seconds...");
                
                // Create new client instance for next attempt if the current one is in a bad state
                if (_client.State == WebSocketState.Aborted || _client.State == WebSocketState.Closed)
                {
                    _client.Dispose();
                    _client = new ClientWebSocket();
                    Debug.Log("Recreated WebSocket client after failure.");
                }
                
                await Task.Delay(delay);
            }
        }
        
        if (!connected)
        {
            Debug.LogError("Failed to establish WebSocket connection after all retry attempts.");
            
            // Track final connection failure
            try
            {
                Debug.LogWarning("WebSocketConnectionFailed: Failed to establish WebSocket connection after all retry attempts");
            }
            catch (Exception trackEx)
            {
                Debug.LogError("Failed to track WebSocket connection failure: " + trackEx.Message);
            }
        }
        
        // Reached both after success and after giving up, so a later call can start a new attempt.
        _isConnecting = false;
    }
    
    public async Task SendMessageAsync(string message)
    {
        try
        {
            if (_client != null && _client.State == WebSocketState.Open)
            {
                // Sent as one complete text frame with endOfMessage set.
                var buffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
                await _client.SendAsync(buffer, WebSocketMessageType.Text, true, _cts.Token);
            }
            else
            {
                Debug.LogError("WebSocket is not connected.");
                
                // Track attempt to send message when not connected
                try
                {
                    Debug.LogWarning($"WebSocketNotConnected: Attempted to send message when WebSocket is not connected");
                }
                catch (Exception trackEx)
                {
                    Debug.LogError("Failed to track WebSocket not connected error: " + trackEx.Message);
                }
                
                // If another attempt is already running, ConnectAsync returns at once; the state
                // check below then usually finds the socket not open, and the message is dropped
                // without an exception.
                if (_autoReconnect && _serverUri != null)
                {
                    Debug.Log("Attempting to reconnect before sending message...");
                    await ConnectAsync(_serverUri.ToString());
                    
                    if (_client != null && _client.State == WebSocketState.Open)
                    {
                        var buffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
                        await _client.SendAsync(buffer, WebSocketMessageType.Text, true, _cts.Token);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Track WebSocket send error
            try
            {
                Debug.LogWarning($"{ex}: Error sending WebSocket message");
            }
            catch (Exception trackEx)
            {
                Debug.LogError("Failed to track WebSocket send error: " + trackEx.Message);
            }
            
            // Rethrow the exception to be caught by the caller
            throw;
        }
    }
    
    /// <summary>
    /// Reads until the socket leaves Open. A text message longer than the 1024-byte buffer is read
    /// in parts and decoded whole. A close from the service is acknowledged and, with
    /// auto-reconnect on, followed by a reconnect.
    /// </summary>
    private async Task ReceiveMessagesAsync()
    {
        // One buffer is reused for every part of every message.
        var buffer = new ArraySegment<byte>(new byte[1024]);
        while (_client != null && _client.State == WebSocketState.Open)
        {
            try
            {
                // A cancelled _cts ends this wait with an exception that one of the catches below
                // handles.
                WebSocketReceiveResult result = await _client.ReceiveAsync(buffer, _cts.Token);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    // Answers the close, which takes the client out of Open. ConnectAsync
                    // therefore builds a new client, and that connection starts its own receive
                    // loop before this one breaks.
                    await _client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    if (_autoReconnect && _serverUri != null)
                    {
                        Debug.Log("WebSocket closed by the server. Attempting to reconnect...");
                        await ConnectAsync(_serverUri.ToString());
                    }
                    break;
                }
                if (result.MessageType == WebSocketMessageType.Text)
                {
                    // Only result.Count bytes of each part are valid; the rest of the buffer holds
                    // older data.
                    using var received = new System.IO.MemoryStream();
                    received.Write(buffer.Array, 0, result.Count);
                    while (!result.EndOfMessage)
                    {
                        result = await _client.ReceiveAsync(buffer, _cts.Token);
                        received.Write(buffer.Array, 0, result.Count);
                    }
                    // Decoded only after all parts arrive, so a multi-byte UTF-8 character split
                    // across two parts still decodes correctly.
                    string message = Encoding.UTF8.GetString(received.ToArray());
                    // Process the received message on the main thread
                    try
                    {
                        var messageObject = JsonSerializer.Deserialize<JsonRpcWebsocketResponse>(message);
                        Debug.Log("Deserialized message: " + JsonSerializer.Serialize(messageObject));
                        // A message without params or result is logged and otherwise ignored.
                        if (messageObject != null &&
                            messageObject.Params != null &&
                            messageObject.Params.Result != null)
                        {
                            var title = messageObject.Params.Result.Title;
                            var action = messageObject.Params.Result.Action;
                            var id = messageObject.Params.Result.Id;
                            var active = messageObject.Params.Result.Active;
                            var position = messageObject.Params.Result.Position;
                            var coordinates = messageObject.Params.Result.Coordinates;
                            var size = messageObject.Params.Result.Size;
                            var contentResolution = messageObject.Params.Result.ContentResolution;
                            var type = messageObject.Params.Result.Type;
                            var url = messageObject.Params.Result.Url;
                            // Assumes action is present; a missing action throws and is handled by
                            // the outer catch, which reads on while the socket is open.
                            Debug.Log($"Action: {action.ToUpper()}, ID: {id}, Active: {active}, Position: {position}, Coordinates: {string.Join(",", coordinates ?? Array.Empty<float>())}, Size: {string.Join(",", size ?? Array.Empty<float>())}, Content Resolution: {string.Join(",", contentResolution ?? Array.Empty<int>())}, Type: {type}, URL: {url}");
                            // Read here on the receive thread, so each queued action works on the
                            // window that was active when the message arrived, not when the action
                            // runs.
                            WindowEntity activeWindow = gameManager.activeWindow;
                            // Upper-cased before matching, so "init" and "Init" both reach the
                            // INIT case; any unlisted action takes the default branch.
                            switch (action.ToUpper())
                            {
                                case "INIT":
                                    UnityMainThreadDispatcher.Instance().Enqueue(() => 
                                    {
                                        if (activeWindow?.controlWindow != null)
                                        {
                                            // Only a window with a ControlWindow gets the id.
                                            activeWindow.websocketId = id;
                                        }
                                    });
                                    break;
                                case "CLOSE":
                                    UnityMainThreadDispatcher.Instance().Enqueue(async () => 
                                    {
                                        
                                        // With no active window there are no action windows to close.
                                        foreach (var window in activeWindow?.actionWindows ?? new List<WindowEntity>())
                                        {
                                            window.controlWindow.CloseWindow();
                                        }
                                        if (activeWindow?.controlWindow != null) {
                                            // The save is awaited before CloseWindow, which
                                            // destroys the window's game object.
                                            await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(activeWindow, true, true);
                                            activeWindow.controlWindow.CloseWindow();
                                        }
                                        // Runs even when there was no active window to close.
                                        gameManager.cameraController.SetTrackpadPluginRunningState(false);
                                    });
                                    break;
                                case "SEARCH":
                                    UnityMainThreadDispatcher.Instance().Enqueue(async () => {
                                        // Closes action windows as CLOSE does, but the active
                                        // window itself stays open.
                                        foreach (var window in activeWindow?.actionWindows ?? new List<WindowEntity>())
                                        {
                                            window.controlWindow.CloseWindow();
                                        }
                                        // Delay to wait for tabs to close, "workaround"
                                        await Task.Delay(1000);
                                        // Runs after a fixed one-second wait, whether or not the
                                        // closes have finished.
                                        gameManager.instantiateWindowController.CleanUpActionWindows();
                                    });
                                    break;
                                default:
                                    UnityMainThreadDispatcher.Instance().Enqueue(async () => 
                                    {
                                        
                                        var actionWindows = activeWindow.actionWindows;
                                        // When inactive, closes each visible action window other
                                        // than the active one whose websocketId equals the message
                                        // id and whose name contains the title; for example, title
                                        // "Docs" matches a window named "Docs 2".
                                        if (!active) {
                                            foreach (var window in actionWindows) {
                                                if (window.gameObject.activeInHierarchy && window != activeWindow ) {

                                                    if (window.websocketId == id && window.name.Contains(title)) {

                                                        window.controlWindow.CloseWindow();
                                                    }
                                                }
                                            }
                                        }
                                        else {
                                            // The spawn point starts from
                                            // WindowHelper.GetMouseWorldOnPlane at the active
                                            // window's z and adds the first two coordinates; for
                                            // example, a result of (2, 1) with coordinates [0.5,
                                            // -0.3] gives (2.5, 0.7). Size needs three entries and
                                            // coordinates needs two.
                                            Vector3 activeWindowPosition = WindowHelper.GetMouseWorldOnPlane(activeWindow.transform.position.z, gameManager.cameraController.mainCamera);

                                            float spawnX = activeWindowPosition.x + coordinates[0];
                                            float spawnY = activeWindowPosition.y + coordinates[1];
                                            await gameManager.instantiateWindowController.InstantiateActionWindow(title, 
                                            new Vector3(spawnX, spawnY, activeWindow.transform.position.z),
                                            id, url, true, new Vector3(size[0], size[1], size[2]), contentResolution);
                                        }
                                        // Delay to wait for tabs to close, "workaround"
                                        await Task.Delay(1000);
                                        // Runs after both the closing path and the spawning path.
                                        gameManager.instantiateWindowController.CleanUpActionWindows();
                                    });
                                    break;
                            }
                            
                        }
                    }
                    catch (JsonException ex)
                    {
                        // Handles only JSON errors; any other exception from the dispatch code
                        // goes to the outer catch.
                        Debug.LogError("Deserialization error: " + ex.Message);
                        // Track WebSocket JSON deserialization error
                        try
                        {
                            Debug.LogWarning($"{ex}: WebSocket JSON deserialization error");
                        }
                        catch (Exception trackEx)
                        {
                            Debug.LogError("Failed to track JSON deserialization error: " + trackEx.Message);
                        }
                    }
                }
            }
            catch (WebSocketException ex)
            {
                Debug.LogError("WebSocket error: " + ex.Message);
                // Track WebSocket receive error
                try
                {
                    Debug.LogWarning($"{ex}: WebSocket receive error");
                }
                catch (Exception trackEx)
                {
                    Debug.LogError("Failed to track WebSocket receive error: " + trackEx.Message);
                }
                
                // Attempt reconnection if it's a connection error, unless Disconnect cancelled it
                if (_autoReconnect && _serverUri != null && !_cts.IsCancellationRequested)
                {
                    Debug.Log("WebSocket error. Attempting to reconnect...");
                    await ConnectAsync(_serverUri.ToString());
                }
                // Ends this loop; a successful reconnect has already started a new one.
                break;
            }
            catch (Exception ex)
            {
                // Reached for cancellation and for any error that is neither a socket nor a JSON
                // error, including failures inside the dispatch switch.
                Debug.LogError("Unexpected error in WebSocket receive loop: " + ex.Message);
                // Track unexpected WebSocket errors
                try
                {
                    Debug.LogWarning($"{ex}: Unexpected WebSocket error");
                }
                catch (Exception trackEx)
                {
                    Debug.LogError("Failed to track unexpected WebSocket error: " + trackEx.Message);
                }

                // A socket still open is read on, since ConnectAsync would keep it and start no
                // new receive loop.
                if (_client != null && _client.State == WebSocketState.Open) continue;
                
                // Attempt reconnection for unexpected errors, unless Disconnect cancelled it
                if (_autoReconnect && _serverUri != null && !_cts.IsCancellationRequested)
                {
                    Debug.Log("Unexpected WebSocket error. Attempting to reconnect...");
                    await ConnectAsync(_serverUri.ToString());
                }
                // Leaves the loop whether or not a reconnect was made.
                break;
            }
        }
    }

    /// <summary>
    /// Cancels pending operations and drops the client, and the receive loop does not reconnect;
    /// the cancelled source is replaced on the next ConnectAsync.
    /// </summary>
    public void Disconnect()
    {
        if (_cts != null) 
        {
            _cts.Cancel();
        }
        
        // A client already Closed is left in place; ConnectAsync replaces a Closed client anyway.
        if (_client != null && _client.State != WebSocketState.Closed)
        {
            // After this, SendMessageAsync sees a null client and, with auto-reconnect on and a
            // known address, reconnects.
            _client.Dispose();
            _client = null;
        }
    }
    
    /// <summary>
    /// Sets whether the WebSocket client should automatically attempt to reconnect
    /// </summary>
    public void SetAutoReconnect(bool enabled)
    {
        // Takes effect at the next reconnect decision; a retry loop already inside ConnectAsync
        // runs on.
        _autoReconnect = enabled;
    }
}

/// <summary>
/// Envelope of a JSON-RPC notification; the receive loop only uses Params.Result.
/// </summary>
public class JsonRpcWebsocketResponse
{
    [System.Text.Json.Serialization.JsonPropertyName("jsonrpc")]
    public string JsonRpc { get; set; }
    [System.Text.Json.Serialization.JsonPropertyName("method")]
    public string Method { get; set; }
    [System.Text.Json.Serialization.JsonPropertyName("params")]
    public JsonRpcWebsocketParams Params { get; set; }
}

public class JsonRpcWebsocketParams
{
    [System.Text.Json.Serialization.JsonPropertyName("subscription")]
    public long Subscription { get; set; }

    /// <summary>
    /// Null when the notification carries no result, and the receive loop skips such messages.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("result")]
    public AppResult Result { get; set; }
}

public class AppResult
{
    [System.Text.Json.Serialization.JsonPropertyName("action")]
    public string Action { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("id")]
    public string Id { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("title")]
    public string Title { get; set; }

    /// <summary>
    /// A missing active field reads as false, which sends a default action down the closing path.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("active")]
    public bool Active { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("position")]
    public string Position { get; set; }

    /// <summary>
    /// Arrays are null when absent; the log line substitutes empty arrays, but the spawn path
    /// indexes into them.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("coordinates")]
    public float[] Coordinates { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("size")]
    public float[] Size { get; set; }

    /// <summary>
    /// Maps the snake_case content_resolution key; its value is passed on as the spawned window's
    /// content resolution.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("content_resolution")]
    public int[] ContentResolution { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("type")]
    public string Type { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("url")]
    public string Url { get; set; }
}
