using System.Text.Json.Serialization;

/// <summary>
/// Parameters for app_install, nested under the "app" key.
/// </summary>
public class InstallAppPayload
{
    [JsonPropertyName("app")]
    public InstallApp App { get; set; }
}
