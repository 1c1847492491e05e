/*
 * Runs one helper operation chosen by the first argument and writes the outcome as an indented
 * JSON HelperResponse to a file named after the caller's nonce. The exit code only says which path
 * was taken; the caller reads the details from GetOutputPath with the same nonce.
 */
using System.Linq;
using System.Security.Principal;
using System.Text.Json;
using System.Text.RegularExpressions;
using MongooseDriveMonitor.Core.Models;

internal static partial class HelperProgram
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    /// <summary>
    /// RunAsync calls this only after NoncePattern accepted the nonce, so there the file name is
    /// always 32 hex digits plus .json inside HelperResults.
    /// </summary>
    internal static string GetOutputPath(string nonce) => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Mongoose Drive Monitor",
        "HelperResults",
        nonce + ".json");

    public static async Task<int> RunAsync(string[] args)
    {
        try
        {
            // Names are compared in lower case, so "Read-Smart" selects read-smart; no argument
            // gives "".
            var operation = args.FirstOrDefault()?.ToLowerInvariant() ?? "";
            var disk = ReadInt(args, "--disk");
            var nonce = ReadValue(args, "--nonce");
            // Exit code 2 means no file is written. The nonce must be 32 hex digits, and every
            // operation except the three diagnostic ones needs --disk from 0 to 4095. An unknown
            // operation with a valid disk passes here and ends as an Error response.
            if (nonce is null || !NoncePattern().IsMatch(nonce) || (operation is not "diagnose-device" and not "read-diagnostic-active" and not "restore-diagnostic" && disk is not (>= 0 and <= 4095)))
            {
                return 2;
            }

            // Disk can be null only for the diagnostic operations, which ignore diskNumber.
            var diskNumber = disk ?? 0;
            var outputPath = GetOutputPath(nonce);
            var response = operation switch
            {
                "restore-diagnostic" => new HelperResponse { Diagnostic = await DiagnosticOperations.RecoverAsync(ReadValue(args, "--recovery") ?? "") },
                "diagnose-device" => new HelperResponse { Diagnostic = await DiagnosticOperations.RunAsync(DiagnosticOperations.Decode(ReadValue(args, "--target")), args.Contains("--allow-activation", StringComparer.Ordinal), outputPath) },
                "read-diagnostic-active" => new HelperResponse { Diagnostic = await DiagnosticOperations.ReadOnlyAsync(DiagnosticOperations.Decode(ReadValue(args, "--target"))) },
                "read-smart" => new HelperResponse { Smart = await SmartThresholdReader.ReadAsync(diskNumber) },
                "self-test" => new HelperResponse { SelfTest = await SmartctlProvider.StartAsync(diskNumber, ReadValue(args, "--kind") ?? "") },
                "self-test-status" => new HelperResponse { SelfTest = await SmartctlProvider.StatusAsync(diskNumber) },
                _ => new HelperResponse { Error = "Unknown helper operation." }
            };
            Directory.CreateDirectory(Path.GetDirectoryName(outputPath)!);
            await File.WriteAllTextAsync(outputPath, JsonSerializer.Serialize(response, JsonOptions));
            // Error is set here only by the unknown-operation branch, giving 3.
            return response.Error is null ? 0 : 3;
        }
        catch (Exception ex)
        {
            // A thrown exception is reported through the same file when the nonce is valid; a
            // failed write is swallowed, so the helper still returns 4.
            try
            {
                var nonce = ReadValue(args, "--nonce");
                if (nonce is not null && NoncePattern().IsMatch(nonce))
                {
                    var outputPath = GetOutputPath(nonce);
                    Directory.CreateDirectory(Path.GetDirectoryName(outputPath)!);
                    await File.WriteAllTextAsync(outputPath, JsonSerializer.Serialize(new HelperResponse { Error = ex.Message }, JsonOptions));
                }
            }
            catch
            {
            }

            return 4;
        }
    }

    /// <summary>
    /// The key match ignores case and the first occurrence wins; a key given as the last argument
    /// yields null.
    /// </summary>
    private static string? ReadValue(string[] args, string key)
    {
        var index = Array.FindIndex(args, value => value.Equals(key, StringComparison.OrdinalIgnoreCase));
        return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
    }

    private static int? ReadInt(string[] args, string key) => int.TryParse(ReadValue(args, key), out var value) ? value : null;

    [GeneratedRegex("^[A-Fa-f0-9]{32}$", RegexOptions.CultureInvariant)]
    private static partial Regex NoncePattern();
}

/// <summary>
/// Each response fills exactly one of Diagnostic, Smart, SelfTest or Error.
/// </summary>
internal sealed class HelperResponse
{
    public DiagnosticReadResult? Diagnostic { get; init; }
    public EnhancedSmartResult? Smart { get; init; }
    public SelfTestStatus? SelfTest { get; init; }
    public string? Error { get; init; }
}
