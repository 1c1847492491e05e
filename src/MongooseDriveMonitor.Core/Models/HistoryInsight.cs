/*
 * Summarizes trends across stored samples, with defaults describing the not-enough-data case.
 */
namespace MongooseDriveMonitor.Core.Models;

public sealed class HistoryInsight
{
    public int SampleCount { get; init; }

    /// <summary>
    /// Pluralizes by count: 1 gives "1 sample", 1200 gives "1,200 samples" with N0 grouping.
    /// </summary>
    public string SampleCountDisplay => $"{SampleCount:N0} sample{(SampleCount == 1 ? "" : "s")}";

    public string TemperatureTrendDisplay { get; init; } = "Not enough data";

    public int? TemperatureChangeCelsius { get; init; }

    public int? HealthScoreChange { get; init; }

    public string Summary { get; init; } = "Collect at least two samples to calculate a trend.";
}
