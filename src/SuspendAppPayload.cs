using System.Text.Json.Serialization;

/// <summary>
/// Parameters for suspending an app, nested under the "app" key.
/// </summary>
public class SuspendAppPayload
{
    [JsonPropertyName("app")]
    public SuspendApp App { get; set; }
}
