/*
 * Holds one volume's capacity and health readings and derives used and free space, percentages,
 * display text and a health state from them. When size or free space is missing, the percentages
 * are zero and the display text says "unavailable".
 */
using MongooseDriveMonitor.Core.Services;

namespace MongooseDriveMonitor.Core.Models;

public sealed class VolumeSnapshot
{
    public string DriveLetter { get; init; } = "";
    public string Label { get; init; } = "Local volume";
    public string FileSystem { get; init; } = "Unknown";
    public string HealthStatus { get; init; } = "Unknown";
    public ulong? SizeBytes { get; init; }
    public ulong? FreeBytes { get; init; }
    public bool IsLowSpace { get; set; }

    /// <summary>
    /// Free space is capped at the size before subtracting, so the unsigned result cannot wrap. For
    /// example, size 100 and free 150 give 0 used.
    /// </summary>
    public ulong? UsedBytes => SizeBytes is null || FreeBytes is null
        ? null
        : SizeBytes.Value - Math.Min(SizeBytes.Value, FreeBytes.Value);

    /// <summary>
    /// A size above zero is required to avoid dividing by zero. For example, size 200 and free 50
    /// give 150 used, which is 75%.
    /// </summary>
    public double UsedPercent => SizeBytes is > 0 && FreeBytes is not null
        ? UsedBytes!.Value * 100.0 / SizeBytes.Value
        : 0;

    public double FreePercent => SizeBytes is > 0 && FreeBytes is not null
        ? Math.Min(SizeBytes.Value, FreeBytes.Value) * 100.0 / SizeBytes.Value
        : 0;

    public string DisplayName => !string.IsNullOrWhiteSpace(DriveLetter)
        ? $"{DriveLetter}  {Label}"
        : Label;

    public string UsageDisplay => SizeBytes is null || FreeBytes is null
        ? TextCatalog.Get("Capacity unavailable")
        : TextCatalog.Format("{0} used of {1}", ByteFormatter.Format(UsedBytes!.Value), ByteFormatter.Format(SizeBytes.Value));

    public string FreeSpaceDisplay => SizeBytes is null || FreeBytes is null
        ? TextCatalog.Get("Free space unavailable")
        : TextCatalog.Format("{0} free ({1:F1}%)", ByteFormatter.Format(Math.Min(SizeBytes.Value, FreeBytes.Value)), FreePercent);

    public string SpaceStatus => IsLowSpace ? "Low space" : HealthStatus;

    /// <summary>
    /// Low space takes priority over the health text. Only "Healthy", in any letter case, maps to
    /// Good; any other text maps to Unknown.
    /// </summary>
    public HealthState SpaceHealthState => IsLowSpace
        ? HealthState.Attention
        : HealthStatus.Equals("Healthy", StringComparison.OrdinalIgnoreCase)
            ? HealthState.Good
            : HealthState.Unknown;
}
