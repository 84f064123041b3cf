using System.Text.Json.Serialization;

/// <summary>
/// Parameters for resuming an app, nested under the "app" key.
/// </summary>
public class ResumeAppPayload
{
    [JsonPropertyName("app")]
    public ResumeApp App { get; set; }
}
