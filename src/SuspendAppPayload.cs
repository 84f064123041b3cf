/*
 * Suspend request body: an app object holding the app id and a traceparent, under the JSON names
 * id and traceparent.
 */
using System.Text.Json.Serialization;

public class SuspendAppPayload
{
    [JsonPropertyName("app")]
    public SuspendApp App { get; set; }
}

public class SuspendApp
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("traceparent")]
    public string Traceparent { get; set; }
}
