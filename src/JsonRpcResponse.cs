using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// Shape of a JSON-RPC 2.0 response from the app-store service; the answer sits under
/// result.data. An error reply leaves Result null.
/// </summary>
[System.Serializable]
public class JsonRpcResponse
{
    [JsonPropertyName("jsonrpc")]
    public string JsonRpc { get; set; }

    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("result")]
    public JsonRpcResult Result { get; set; }
}

public class JsonRpcResult
{
    [JsonPropertyName("data")]
    public JsonElement Data { get; set; }
}
