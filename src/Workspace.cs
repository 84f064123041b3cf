using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// A workspace as app_get_workspaces lists it, with the window states saved in it.
/// </summary>
public class Workspace
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("window_states")]
    public List<UpdateAppState> WindowStates { get; set; } = new List<UpdateAppState>();

    public static List<Workspace> GetWorkspaces(JsonElement data)
    {
        return data.GetProperty("workspaces").Deserialize<List<Workspace>>();
    }
}
