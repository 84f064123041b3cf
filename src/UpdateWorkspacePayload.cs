/*
 * Workspace update body: a workspace object that carries only a traceparent string.
 */
using System.Text.Json.Serialization;

public class UpdateWorkspacePayload
{
    [JsonPropertyName("workspace")]
    public UpdateWorkspace Workspace { get; set; }

}

public class UpdateWorkspace
{
    [JsonPropertyName("traceparent")]
    public string Traceparent { get; set; }
}
