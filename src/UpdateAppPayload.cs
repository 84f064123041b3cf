/*
 * Body of app_update, built by InitHttp.UpdateApp: an app object with the app id and a fresh
 * traceparent.
 */
using System.Text.Json.Serialization;

public class UpdateAppPayload
{
    [JsonPropertyName("app")]
    public UpdateApp App { get; set; }
}

public class UpdateApp
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("traceparent")]
    public string Traceparent { get; set; }
}
