/*
 * Bundles one capture of drive snapshots with its source label, a capture time defaulting to now
 * and an optional warning.
 */
namespace MongooseDriveMonitor.Core.Models;

public sealed class TelemetryResult
{
    public string Source { get; init; } = "Windows Storage";

    public DateTimeOffset CapturedAt { get; init; } = DateTimeOffset.Now;

    public IReadOnlyList<DriveSnapshot> Drives { get; init; } = [];

    public string? Warning { get; init; }
}
