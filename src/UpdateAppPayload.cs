using System.Text.Json.Serialization;

/// <summary>
/// Parameters for app_update, nested under the "app" key.
/// </summary>
public class UpdateAppPayload
{
    [JsonPropertyName("app")]
    public UpdateApp App { get; set; }
}
