using System.Text.Json.Serialization;

/// <summary>
/// Parameters for stopping an app, nested under the "app" key.
/// </summary>
public class StopAppPayload
{
    [JsonPropertyName("app")]
    public StopApp App { get; set; }
}
