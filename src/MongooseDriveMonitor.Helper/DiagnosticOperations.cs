using System.Text;
using System.Text.Json;
using MongooseDriveMonitor.Core.Models;
using MongooseDriveMonitor.Core.Services;

/// <summary>
/// The guided diagnostic of a drive that Windows holds disabled: it is activated with its data
/// protected, read, and put back as it was.
/// </summary>
internal static class DiagnosticOperations
{
    private const string NotMatched = "The device could not be matched. It may have been removed or replaced.";

    /// <summary>
    /// A single platform instance serves every operation in this class.
    /// </summary>
    private static readonly IDiagnosticSessionPlatform Platform = new WindowsDiagnosticPlatform();

    /// <summary>
    /// A target or recovery value is the device as Base64 of its UTF-8 JSON; a missing or
    /// unreadable one throws.
    /// </summary>
    public static DiagnosticDevice Decode(string? target) =>
        JsonSerializer.Deserialize<DiagnosticDevice>(Convert.FromBase64String(target ?? throw new ArgumentException("A diagnostic target is required.")))
        ?? throw new ArgumentException("The diagnostic target is empty.");

    /// <summary>
    /// This is the inverse of Decode, and RecoverAsync reads back exactly this form.
    /// </summary>
    public static string Encode(DiagnosticDevice device) => Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(device));

    /// <summary>
    /// An enabled device is read without any change. A disabled one is changed only when
    /// allowActivation is set, and is always disabled again afterwards.
    /// </summary>
    public static async Task<DiagnosticReadResult> RunAsync(DiagnosticDevice target, bool allowActivation, string outputPath)
    {
        var device = await Platform.ResolveAsync(target);
        if (device is null)
        {
            return Incomplete(target, NotMatched);
        }

        if (device.IsEnabled)
        {
            return await Platform.ReadAsync(device);
        }

        if (!allowActivation)
        {
            return Incomplete(device, "The device is disabled. Allow activation to read it; nothing was changed.");
        }

        // Written before anything changes, so the app can restore the device if the helper dies.
        Directory.CreateDirectory(Path.GetDirectoryName(outputPath)!);
        await File.WriteAllTextAsync(outputPath, JsonSerializer.Serialize(new HelperResponse
        {
            Diagnostic = new DiagnosticReadResult { Device = device, Summary = "A diagnostic session is changing this device.", Recovery = Encode(device) }
        }));
        // This comes before the try, so if it throws the device is never enabled.
        await Platform.PrepareProtectionAsync();
        try
        {
            await Platform.EnableAsync(device);
            // The device is resolved again because a disk number can only be matched once it is
            // enabled.
            var active = await Platform.ResolveAsync(device);
            if (active?.DiskNumber is null)
            {
                return Incomplete(device, "The enabled device could not be matched to its disk; nothing was read.");
            }

            // Data is read only while the disk is held offline.
            return await Platform.HoldOfflineAsync(active)
                ? await Platform.ReadAsync(active)
                : Incomplete(active, "The disk could not be held offline, so nothing was read to protect its data.");
        }
        finally
        {
            // The nested finally restores protection even when DisableAsync throws.
            try
            {
                // Disabling targets the device as resolved before it was enabled.
                await Platform.DisableAsync(device);
            }
            finally
            {
                await Platform.RestoreProtectionAsync();
            }
        }
    }

    public static async Task<DiagnosticReadResult> ReadOnlyAsync(DiagnosticDevice target)
    {
        var device = await Platform.ResolveAsync(target);
        return device is null ? Incomplete(target, NotMatched)
            : !device.IsEnabled ? Incomplete(device, "The device is disabled; it was left unchanged and not read.")
            : await Platform.ReadAsync(device);
    }

    /// <summary>
    /// Recovery never reads. It disables the device only if it is enabled now, and always restores
    /// protection, so running it twice is harmless.
    /// </summary>
    public static async Task<DiagnosticReadResult> RecoverAsync(string recovery)
    {
        var expected = Decode(recovery);
        var device = await Platform.ResolveAsync(expected);
        var wasEnabled = device?.IsEnabled == true;
        if (wasEnabled)
        {
            await Platform.DisableAsync(device!);
        }

        await Platform.RestoreProtectionAsync();
        var state = device is null ? "The device was not found" : wasEnabled ? "The device was disabled again" : "The device was already disabled";
        // When the device is not found, the result reports the device decoded from the recovery
        // value.
        return Incomplete(device ?? expected, state + " and the new-disk policy was restored.");
    }

    private static DiagnosticReadResult Incomplete(DiagnosticDevice device, string summary) => new() { Device = device, Summary = summary };
}
