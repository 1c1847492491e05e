namespace MongooseDriveMonitor.Core.Models;

/// <summary>
/// A storage device named by its Plug and Play id, which stays valid while the device is disabled
/// and has no disk number.
/// </summary>
public sealed class DiagnosticDevice
{
    public string InstanceId { get; init; } = "";

    public string Model { get; init; } = "Unknown storage device";

    public string SerialNumber { get; init; } = "Not reported";

    /// <summary>
    /// Null while the device has no disk, as when Windows holds it disabled.
    /// </summary>
    public int? DiskNumber { get; init; }

    public bool IsEnabled { get; init; }
}
