/*
 * Wraps one UpdateAppState under the JSON key app.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

public class UpdateAppStatePayload
{
    [JsonPropertyName("app")]
    public UpdateAppState App { get; set; }
}
