/*
 * Holds drive counts per health state plus a hottest-drive display string that defaults to "Not
 * reported".
 */
namespace MongooseDriveMonitor.Core.Models;

public sealed class DriveFleetSummary
{
    public int TotalCount { get; init; }

    public int HealthyCount { get; init; }

    public int AttentionCount { get; init; }

    public int CriticalCount { get; init; }

    public int UnknownCount { get; init; }

    public string HottestDriveDisplay { get; init; } = "Not reported";
}
