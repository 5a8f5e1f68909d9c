// Stands in for the CalraTo server process: serves the API on --urls with the state seeded from --data until stopped;
// --rate sends the store's files at that many bytes a second.
using CalraToServer;

string Arg(string name) => Array.IndexOf(args, name) is int i && i >= 0 && i + 1 < args.Length ? args[i + 1] : null;

await using var host = await ServerHost.StartAsync(Arg("--urls") ?? "http://127.0.0.1:5080", Arg("--data") ?? ServerHost.DefaultDataFolder);
host.State.DownloadRate = long.Parse(Arg("--rate") ?? "0");
Console.WriteLine($"CalraTo server listening on {host.Address}");
await host.WaitForShutdownAsync();
