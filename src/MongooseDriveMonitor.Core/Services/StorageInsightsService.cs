/*
 * Works out summary figures for display. Summarize counts drives in each health state and picks
 * the hottest drive among those that report a temperature. AnalyzeHistory sorts the samples by
 * time, compares the last value with the first to get the temperature and health-score changes,
 * and turns the temperature change into a trend label and a summary sentence.
 */
using System.Linq;
using MongooseDriveMonitor.Core.Models;

namespace MongooseDriveMonitor.Core.Services;

public sealed class StorageInsightsService
{
    public DriveFleetSummary Summarize(IEnumerable<DriveSnapshot> drives)
    {
        var snapshots = drives.ToList();
        // OrderByDescending is a stable sort, so when two drives share the top temperature the one
        // that comes first in the input wins.
        var hottest = snapshots.Where(drive => drive.TemperatureCelsius.HasValue).OrderByDescending(drive => drive.TemperatureCelsius).FirstOrDefault();
        return new DriveFleetSummary
        {
            TotalCount = snapshots.Count,
            HealthyCount = snapshots.Count(drive => drive.HealthState == HealthState.Good),
            AttentionCount = snapshots.Count(drive => drive.HealthState == HealthState.Attention),
            CriticalCount = snapshots.Count(drive => drive.HealthState == HealthState.Critical),
            UnknownCount = snapshots.Count(drive => drive.HealthState == HealthState.Unknown),
            HottestDriveDisplay = hottest is null ? "Not reported" : $"{hottest.TemperatureCelsius}°C · {hottest.Model}"
        };
    }

    public HistoryInsight AnalyzeHistory(IEnumerable<HistoryPoint> points)
    {
        var ordered = points.OrderBy(point => point.Timestamp).ToList();
        var temperatures = ordered.Where(point => point.TemperatureCelsius.HasValue).ToList();
        // Only the first and last samples that have a temperature count. For readings 40, 43 and
        // 41 the change is 41 − 40 = 1, which gives "Stable".
        int? temperatureChange = temperatures.Count < 2 ? null : temperatures[^1].TemperatureCelsius!.Value - temperatures[0].TemperatureCelsius!.Value;
        // Uses every sample, including those without a temperature, so its endpoints can differ
        // from those of the temperature change.
        var healthChange = ordered.Count < 2 ? (int?)null : ordered[^1].HealthScore - ordered[0].HealthScore;
        // A change of at least ±2 counts as a trend. For example, +3 gives "Rising +3°C" and −2
        // gives "Cooling -2°C", with the minus sign coming from the value.
        var trend = temperatureChange switch
        {
            >= 2 => $"Rising +{temperatureChange}°C",
            <= -2 => $"Cooling {temperatureChange}°C",
            not null => "Stable",
            null => "Not enough data"
        };
        // healthChange is never null here, because two temperature samples mean at least two
        // samples in all. Lowercasing also turns "°C" into "°c".
        var summary = temperatureChange is null
            ? "Collect at least two temperature samples to calculate a trend."
            : $"Across {ordered.Count:N0} samples, temperature is {trend.ToLowerInvariant()} and the health score changed {FormatSigned(healthChange!.Value)} points.";
        return new HistoryInsight
        {
            SampleCount = ordered.Count,
            TemperatureChangeCelsius = temperatureChange,
            HealthScoreChange = healthChange,
            TemperatureTrendDisplay = trend,
            Summary = summary
        };
    }

    /// <summary>
    /// Only positive values get an explicit plus sign, so 5 gives "+5", while 0 and −4 print as "0"
    /// and "-4".
    /// </summary>
    private static string FormatSigned(int value) => value > 0 ? $"+{value}" : value.ToString();
}
