/*
 * Starts, aborts or polls a drive self-test by running smartctl with JSON output against
 * \\.\PhysicalDriveN and turning the reply into a SelfTestStatus. StartAsync and StatusAsync build
 * the argument list, and RunAsync finds the executable, runs it with a 30-second limit and
 * collects both streams. Parse then reads the JSON. For start and abort requests only the exit
 * status decides the state. Status requests look for an ATA self-test status, then the NVMe
 * current operation, and otherwise report that no test ran.
 */
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using MongooseDriveMonitor.Core.Models;

internal static class SmartctlProvider
{
    /// <summary>
    /// Kind is compared case-insensitively, and "extended" maps to smartctl's "long" test. An
    /// unknown kind returns Unsupported without starting a process.
    /// </summary>
    public static Task<SelfTestStatus> StartAsync(int disk, string kind) => kind.ToLowerInvariant() switch
    {
        "short" => RunAsync(disk, ["-j", "-t", "short", $@"\\.\PhysicalDrive{disk}"], true),
        "extended" => RunAsync(disk, ["-j", "-t", "long", $@"\\.\PhysicalDrive{disk}"], true),
        "abort" => RunAsync(disk, ["-j", "-t", "abort", $@"\\.\PhysicalDrive{disk}"], true),
        _ => Task.FromResult(Unsupported(disk, "The requested self-test kind is invalid."))
    };

    /// <summary>
    /// The -a option asks for all SMART information, which includes the self-test status fields
    /// that Parse looks for.
    /// </summary>
    public static Task<SelfTestStatus> StatusAsync(int disk) => RunAsync(disk, ["-j", "-a", $@"\\.\PhysicalDrive{disk}"], false);

    private static async Task<SelfTestStatus> RunAsync(int disk, string[] arguments, bool starting)
    {
        // A missing smartctl is reported as Unsupported, not thrown.
        var executable = FindExecutable();
        if (executable is null)
        {
            return Unsupported(disk, "SMART self-tests require smartctl. Install smartmontools or place signed smartctl.exe in the app Tools folder.");
        }

        // ArgumentList passes each entry as one argument with no manual quoting; both streams are
        // redirected for Parse.
        var startupInfo = new ProcessStartInfo(executable) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true };
        foreach (var argument in arguments)
        {
            startupInfo.ArgumentList.Add(argument);
        }

        using var process = Process.Start(startupInfo);
        if (process is null)
        {
            return Unsupported(disk, "The self-test provider could not be started.");
        }

        // Both streams are drained before the wait, so output larger than a pipe buffer cannot
        // block smartctl until the timeout.
        var outputTask = process.StandardOutput.ReadToEndAsync();
        var errorTask = process.StandardError.ReadToEndAsync();
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        try
        {
            await process.WaitForExitAsync(timeout.Token);
        }
        catch (OperationCanceledException)
        {
            // The whole process tree is killed; a kill that fails, for example because smartctl
            // just exited, is ignored.
            try { process.Kill(true); } catch { }
            return Unsupported(disk, "The self-test provider timed out.");
        }

        var output = await outputTask;
        var error = await errorTask;
        // ExitCode is read only here, after a normal exit.
        return Parse(disk, output, error, process.ExitCode, starting);
    }

    private static SelfTestStatus Parse(int disk, string output, string error, int exitCode, bool starting)
    {
        try
        {
            using var document = JsonDocument.Parse(output);
            var root = document.RootElement;
            // Collects the text of each smartctl.messages entry with a non-blank string, joined by
            // spaces, or "" when the path is absent. It is preferred over stderr as the summary.
            var messages = TryPath(root, out var values, "smartctl", "messages") ? string.Join(" ", values.EnumerateArray().Select(item => item.TryGetProperty("string", out var text) ? text.GetString() : null).Where(value => !string.IsNullOrWhiteSpace(value))) : "";

            if (starting)
            {
                // Only the two lowest smartctl exit-status bits mark a rejected
                // command; the higher bits report device state.
                var rejected = (exitCode & 0b11) != 0;
                // Exit code 4 has neither low bit set, so the request counts as accepted.
                return new SelfTestStatus { DiskNumber = disk, State = rejected ? SelfTestState.Unsupported : SelfTestState.Starting, Summary = rejected ? Clean(messages, error, "The device rejected the self-test request.") : Clean(messages, error, "Self-test command accepted. Refresh status to track progress.") };
            }

            if (TryPath(root, out var status, "ata_smart_data", "self_test", "status", "string"))
            {
                // Example: "Self-test routine in progress" gives Running. Remaining_percent is
                // passed on only when it is an integer.
                var text = status.GetString() ?? "SMART self-test status reported.";
                int? remaining = null;
                if (TryPath(root, out var percent, "ata_smart_data", "self_test", "status", "remaining_percent") && percent.TryGetInt32(out var parsed))
                {
                    remaining = parsed;
                }
                // Matching is done on substrings and the order decides the result: "progress"
                // comes before "completed without error" and "aborted", and any other text is a
                // failure the test found.
                var state = text.Contains("progress", StringComparison.OrdinalIgnoreCase) ? SelfTestState.Running : text.Contains("completed without error", StringComparison.OrdinalIgnoreCase) ? SelfTestState.Completed : text.Contains("aborted", StringComparison.OrdinalIgnoreCase) ? SelfTestState.Aborted : SelfTestState.Failed;
                return new SelfTestStatus { DiskNumber = disk, State = state, PercentRemaining = remaining, Summary = text };
            }

            // This is reached only without an ATA status. An operation value of 0 means no test is
            // running and is shown as Completed; any other value is shown as Running.
            if (TryPath(root, out var operation, "nvme_self_test_log", "current_self_test_operation", "value") && operation.TryGetInt32(out var currentOperation))
            {
                var state = currentOperation == 0 ? SelfTestState.Completed : SelfTestState.Running;
                return new SelfTestStatus { DiskNumber = disk, State = state, Summary = currentOperation == 0 ? "No NVMe self-test is currently running." : "An NVMe device self-test is running." };
            }

            // Neither status path was present in the reply.
            return new SelfTestStatus { DiskNumber = disk, State = SelfTestState.NotRun, Summary = Clean(messages, error, "No self-test result was reported by this controller.") };
        }
        catch (JsonException)
        {
            // An empty or non-JSON reply lands here, and stderr text is preferred over the raw
            // output as the summary.
            return new SelfTestStatus { DiskNumber = disk, State = SelfTestState.Failed, Summary = Clean(error, output, "The self-test provider returned an unreadable response.") };
        }
    }

    private static bool TryPath(JsonElement element, out JsonElement result, params string[] names)
    {
        // Walks one property per name from element; after the first missing name it returns false
        // and result should not be used.
        result = element;
        foreach (var name in names)
        {
            if (!result.TryGetProperty(name, out result))
            {
                return false;
            }
        }
        return true;
    }

    private static string Clean(string first, string second, string fallback)
    {
        // Takes the first non-blank of first and second, else fallback, and turns line breaks into
        // single spaces. Text over 300 characters is cut to 300 plus an ellipsis, so 350
        // characters become 301.
        var value = !string.IsNullOrWhiteSpace(first) ? first : !string.IsNullOrWhiteSpace(second) ? second : fallback;
        value = string.Join(" ", value.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries));
        return value.Length <= 300 ? value : value[..300] + "…";
    }

    /// <summary>
    /// Searches a Tools folder next to the app, then smartmontools under Program Files, then
    /// Program Files (x86). The first file that exists wins, or null if none does.
    /// </summary>
    private static string? FindExecutable() => new[]
    {
        Path.Combine(AppContext.BaseDirectory, "Tools", "smartctl.exe"),
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "smartmontools", "bin", "smartctl.exe"),
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "smartmontools", "bin", "smartctl.exe")
    }.FirstOrDefault(File.Exists);

    private static SelfTestStatus Unsupported(int disk, string message) => new()
    {
        DiskNumber = disk,
        State = SelfTestState.Unsupported,
        Summary = message
    };
}
