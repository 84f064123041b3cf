/*
 * JSON-RPC 2.0 request envelope that HttpRequestNode serializes; Params holds any payload object
 * and is left out when null.
 */
using System.Text.Json.Serialization;

[System.Serializable]
public class JsonRpcRequest
{
    [JsonPropertyName("jsonrpc")]
    public string JsonRpc { get; set; }

    [JsonPropertyName("method")]
    public string Method { get; set; }

    [JsonPropertyName("params")]
    public object Params { get; set; }

    [JsonPropertyName("id")]
    public string Id { get; set; }
}
