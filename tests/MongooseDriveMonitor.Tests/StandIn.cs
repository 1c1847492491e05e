using System.Text.Json;

namespace MongooseDriveMonitor.Tests;

/// <summary>The helper's tests share the stand-in machine and environment, so they run one at a time.</summary>
[CollectionDefinition(nameof(StandInCollection))]
public sealed class StandInCollection;

/// <summary>
/// Starts the helper as Program.cs does, with the stand-ins of stubs/ on PATH and a fresh copy of
/// the described machine for each test.
/// </summary>
internal static class StandIn
{
    public static readonly string Stubs = FindStubs(AppContext.BaseDirectory);

    private static string? _state;

    static StandIn()
    {
        Environment.SetEnvironmentVariable("PATH", Path.Combine(Stubs, "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
    }

    public static void FreshMachine()
    {
        _state = Path.Combine(Directory.CreateTempSubdirectory().FullName, "machine.json");
        Environment.SetEnvironmentVariable("MONGOOSE_STUB_STATE", _state);
    }

    /// <summary>The machine as a run left it; null while nothing changed it.</summary>
    public static JsonElement? Machine() => File.Exists(_state) ? JsonDocument.Parse(File.ReadAllText(_state)).RootElement : null;

    public static async Task<(int Code, HelperResponse? Response)> RunAsync(params string[] args)
    {
        var nonce = Guid.NewGuid().ToString("N");
        var code = await HelperProgram.RunAsync([.. args, "--nonce", nonce]);
        var path = HelperProgram.GetOutputPath(nonce);
        return (code, File.Exists(path) ? JsonSerializer.Deserialize<HelperResponse>(File.ReadAllText(path)) : null);
    }

    private static string FindStubs(string folder) =>
        File.Exists(Path.Combine(folder, "stubs", "machine.json")) ? Path.Combine(folder, "stubs") : FindStubs(Path.GetDirectoryName(folder.TrimEnd('/'))!);
}
