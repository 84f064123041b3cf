// Starts the app-store replacement where the bundled default config points (on localhost), or at
// the URL given as the first argument, until Ctrl+C.
using System;
using System.IO;
using System.Text.Json.Nodes;

string url = args.Length > 0 ? args[0] : null;
if (url == null)
{
    var configured = new Uri((string)JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "default-config.json")))["appstore_api_url"]);
    url = $"http://localhost:{configured.Port}";
}
await using AppStoreService service = await AppStoreService.StartAsync(url);
Console.WriteLine($"App store replacement listening on {url}");
await service.WaitForShutdownAsync();
