using System.Text.Json.Serialization;

/// <summary>
/// Parameters for app_start, nested under the "app" key.
/// </summary>
public class StartAppPayload
{
    [JsonPropertyName("app")]
    public StartApp App { get; set; }
}
