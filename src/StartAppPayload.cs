/*
 * Body of app_start, built by InitHttp.StartApp: the app id, the target workspace (serialized as
 * workspace_id) and a traceparent.
 */
using System.Text.Json.Serialization;

public class StartAppPayload
{
    [JsonPropertyName("app")]
    public StartApp App { get; set; }
}

public class StartApp
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("workspace_id")]
    public string WorkspaceId { get; set; }

    [JsonPropertyName("traceparent")]
    public string Traceparent { get; set; }
}
