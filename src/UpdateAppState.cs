/*
 * Per-app state sent inside UpdateAppStatePayload: the id, workspace_id, window position as a
 * float array, a free-form settings object, and a traceparent, all under snake_case JSON names.
 */
using System.Text.Json.Serialization;

public class UpdateAppState
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("workspace_id")]
    public string WorkspaceId { get; set; }

    [JsonPropertyName("window_position")]
    public float[] WindowPosition { get; set; }

    [JsonPropertyName("settings")]
    public object Settings { get; set; }

    [JsonPropertyName("traceparent")]
    public string Traceparent { get; set; }
}
