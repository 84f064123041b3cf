/*
 * Stop request body: an app object holding the app id and a traceparent, under the JSON names id
 * and traceparent.
 */
using System.Text.Json.Serialization;

public class StopAppPayload
{
    [JsonPropertyName("app")]
    public StopApp App { get; set; }
}

public class StopApp
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("traceparent")]
    public string Traceparent { get; set; }
}
