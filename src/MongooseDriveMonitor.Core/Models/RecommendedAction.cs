namespace MongooseDriveMonitor.Core.Models;

/// <summary>
/// One next step for a drive; Title and Detail are already translated, and a higher Priority is
/// shown first.
/// </summary>
public sealed record RecommendedAction(
    string DriveId,
    string DriveModel,
    string Code,
    int Priority,
    HealthState State,
    string Title,
    string Detail);
