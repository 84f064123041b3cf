/*
 * Resume request body: an app object holding the app id and a traceparent, under the JSON names id
 * and traceparent.
 */
using System.Text.Json.Serialization;

public class ResumeAppPayload
{
    [JsonPropertyName("app")]
    public ResumeApp App { get; set; }
}

public class ResumeApp
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("traceparent")]
    public string Traceparent { get; set; }
}
