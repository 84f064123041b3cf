/*
 * Request body for app_get_workspaces, built by InitHttp.GetAllWorkspace, carrying only a
 * workspace traceparent.
 */
using System.Text.Json.Serialization;

public class GetWorkspacePayload
{
    [JsonPropertyName("workspace")]
    public GetWorkspace Workspace { get; set; }
}


public class GetWorkspace
{
    [JsonPropertyName("traceparent")]
    public string Traceparent { get; set; }
}
