/*
 * Request body for creating a workspace: a workspace object that carries only a traceparent
 * string.
 */
using System.Text.Json.Serialization;

public class CreateWorkspacePayload
{
    [JsonPropertyName("workspace")]
    public CreateWorkspace Workspace { get; set; }
}

public class CreateWorkspace
{
    [JsonPropertyName("traceparent")]
    public string Traceparent { get; set; }
}
