namespace MongooseDriveMonitor.Core.Models;

/// <summary>
/// A notification for one drive; Kind and Metric default to a hardware health alert, and only the
/// low-space alert sets them.
/// </summary>
public sealed class AppAlert
{
    public string Id { get; init; } = "";

    public string DriveId { get; init; } = "";

    public string DriveModel { get; init; } = "";

    public HealthState State { get; init; }

    public string Kind { get; init; } = "Health";

    public string Metric { get; init; } = "Health";

    public string Title { get; init; } = "";

    public string Message { get; init; } = "";

    public string RecommendedAction { get; init; } = "";
}
