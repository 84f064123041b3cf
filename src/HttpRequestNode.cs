/*
 * Sends JSON-RPC 2.0 calls as HTTP POSTs to the appstore API URL read from Configuration in Awake,
 * and gives each caller the response whose id matches its request. Each call registers a callback
 * under a new GUID that completes a TaskCompletionSource, then posts the body. After a successful
 * transfer it passes the body to OnRequestCompleted, which parses it and fires the matching
 * callback. The sender then fails the task if nothing completed it, drops its callback and awaits
 * the result, so failures reach the caller as exceptions.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class HttpRequestNode : MonoBehaviour
{
    /// <summary>
    /// Overwritten in Awake from Configuration, so calls need Awake to have run; every request
    /// posts to this one endpoint.
    /// </summary>
    public string _appstoreApiUrl;
    /// <summary>
    /// Pending callbacks keyed by request id; OnRequestCompleted removes an entry when its response
    /// arrives, and the sender removes it once the send is over.
    /// </summary>
    private readonly Dictionary<string, RequestCallback> _callbacks = new Dictionary<string, RequestCallback>();
    void Awake()
    {
        this._appstoreApiUrl = Configuration.Instance.GetConfig().AppstoreApiUrl;
    }

    /// <summary>
    /// Resolves with the response whose id matches this request. It throws when the transport fails,
    /// the send itself raises, or the body cannot be parsed or its id does not match.
    /// </summary>
    public async Task<JsonRpcResponse> SendJsonRpcRequestAsync(string method, object parameters = null)
    {
        string requestId = System.Guid.NewGuid().ToString();
        var tcs = new TaskCompletionSource<JsonRpcResponse>();

        // The callback only sets the result; OnRequestCompleted runs it, inside this same call,
        // when a body carries this id.
        _callbacks[requestId] = (JsonRpcResponse response) =>
        {
            tcs.SetResult(response);
        };

        var request = new JsonRpcRequest
        {
            JsonRpc = "2.0",
            Method = method,
            Params = parameters,
            Id = requestId
        };

        // IgnoreNullValues drops null members, so a call with no parameters sends no params field.
        string jsonPayload = JsonSerializer.Serialize(request, new JsonSerializerOptions
        {
            IgnoreNullValues = true,
        });
        try
        {
            using (UnityWebRequest webRequest = new UnityWebRequest(this._appstoreApiUrl, "POST"))
            {
                byte[] jsonPayloadBytes = Encoding.UTF8.GetBytes(jsonPayload);
                webRequest.uploadHandler = new UploadHandlerRaw(jsonPayloadBytes);
                webRequest.downloadHandler = new DownloadHandlerBuffer();
                webRequest.SetRequestHeader("Content-Type", "application/json");

                UnityWebRequestAsyncOperation operation = webRequest.SendWebRequest();

                // Re-checks after each Task.Yield until the transfer finishes, so the caller is
                // not blocked while the request is in flight.
                while (!operation.isDone)
                {
                    await Task.Yield();
                }

                // Connection errors and responses Unity treats as protocol errors, such as 4xx and
                // 5xx, end here, so their bodies never reach OnRequestCompleted.
                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("HTTP Request failed: " + webRequest.error);

                    // Track HTTP request failure
                    try
                    {
                        // The exception only formats the warning text; it is not thrown.
                        var requestException = new System.Exception($"HTTP request failed: {webRequest.error}");
                        Debug.LogWarning($"{requestException}: HttpRequestError");
                    }
                    catch (System.Exception trackingError)
                    {
                        Debug.LogError($"Failed to track HTTP request error: {trackingError.Message}");
                    }

                    tcs.SetException(new System.Exception($"HTTP request failed: {webRequest.error}"));
                }
                else
                {
                    // Runs synchronously, so a matching callback has already set the result before
                    // the next line, whose TrySetException then does nothing.
                    OnRequestCompleted(webRequest, webRequest.downloadHandler.text, webRequest.responseCode);
                    // A body that completed no callback fails the caller instead of leaving it waiting.
                    tcs.TrySetException(new System.Exception($"No JSON-RPC response for request ID: {requestId}"));
                }
            }
        }
        catch (System.Exception ex)
        {
            // Track unexpected HTTP exceptions
            try
            {
                Debug.LogWarning($"{ex}: Exception sending HTTP request to method: {method}");
            }
            catch (System.Exception trackingError)
            {
                Debug.LogError($"Failed to track HTTP request exception: {trackingError.Message}");
            }

            // Covers errors raised while building or sending the request; the exception reaches
            // the caller when the task is awaited below.
            tcs.SetException(ex);
        }

        // A request that failed or got no matching response leaves no callback behind.
        _callbacks.Remove(requestId);
        // Each path above has completed tcs by now, so this await returns at once or rethrows the
        // stored exception.
        return await tcs.Task;
    }

    /// <summary>
    /// Parses a successful body and completes the callback registered under its id. Every error
    /// here is logged and swallowed, which leaves the sender to fail its own task.
    /// </summary>
    private void OnRequestCompleted(UnityWebRequest request, string responseText, long responseCode)
    {
        try
        {
            // Track HTTP status codes outside 2xx range
            if (responseCode < 200 || responseCode >= 300)
            {
                try
                {
                    var httpException = new System.Exception($"HTTP request failed with status code: {responseCode}");
                    var tags = new Dictionary<string, object>
                    {
                        { "status_code", responseCode },
                        { "api_url", _appstoreApiUrl }
                    };

                    if (!string.IsNullOrEmpty(responseText))
                    {
                        // Keeps at most 1000 characters: a 1500-character body is stored as its
                        // first 1000 characters followed by the truncation marker.
                        tags["response_body"] = responseText.Length > 1000 ? responseText.Substring(0, 1000) + "... (truncated)" : responseText;
                    }

                    Debug.LogWarning($"{httpException}: HttpResponseError");
                }
                catch (System.Exception trackingError)
                {
                    Debug.LogError($"Failed to track HTTP response error: {trackingError.Message}");
                }
            }

            // A null or empty body, or invalid JSON, throws here and goes to the outer catch; a
            // body that is JSON null yields a null response.
            JsonRpcResponse rpcResponse = JsonSerializer.Deserialize<JsonRpcResponse>(responseText);
            string id = rpcResponse?.Id;
            // A missing id, or an id with no registered callback, falls through to the warning
            // branch.
            if (id != null && _callbacks.TryGetValue(id, out RequestCallback callback))
            {
                callback(rpcResponse);
                _callbacks.Remove(id);
            }
            else
            {
                Debug.LogWarning("No callback found for request ID: " + id);

                // Track missing callback
                try
                {
                    var callbackException = new System.Exception($"No callback found for request ID: {id}");
                    Debug.LogWarning($"{callbackException}: CallbackNotFound");
                }
                catch (System.Exception trackingError)
                {
                    Debug.LogError($"Failed to track callback not found error: {trackingError.Message}");
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("An error occurred while processing request: " + e.Message);

            // Track JSON parsing or callback processing exceptions
            try
            {
                Debug.LogWarning($"{e}: Error processing HTTP response");
            }
            catch (System.Exception trackingError)
            {
                Debug.LogError($"Failed to track HTTP response processing error: {trackingError.Message}");
            }
        }
    }

    /// <summary>
    /// Signature of the per-request completion stored in _callbacks.
    /// </summary>
    public delegate void RequestCallback(JsonRpcResponse response);
}
