/*
 * Body of app_install: an app object with the published app's id and a fresh traceparent.
 */
using System.Text.Json.Serialization;

public class InstallAppPayload
{
    [JsonPropertyName("app")]
    public InstallApp App { get; set; }
}

public class InstallApp
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("traceparent")]
    public string Traceparent { get; set; }
}
