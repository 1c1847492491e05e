/*
 * Holds one drive's wear forecast with localized display strings. A default instance is
 * unavailable, shows "Insufficient history" and "Learning", and carries a summary asking for more
 * history.
 */
using MongooseDriveMonitor.Core.Services;

namespace MongooseDriveMonitor.Core.Models;

public sealed class EnduranceForecast
{
    public bool IsAvailable { get; init; }

    public DateTimeOffset? EstimatedExhaustionDate { get; init; }

    public double WearPerYear { get; init; }

    public double Confidence { get; init; }

    public ulong? AverageHostWritesPerDay { get; init; }

    /// <summary>
    /// Confidence is a fraction shown as a whole percentage, so 0.8 displays as 80%.
    /// </summary>
    public string ConfidenceDisplay => IsAvailable
        ? TextCatalog.Format("{0:P0} confidence", Confidence)
        : TextCatalog.Get("Insufficient history");

    public string DateDisplay =>
        EstimatedExhaustionDate?.ToString("MMM yyyy", TextCatalog.Culture) ?? TextCatalog.Get("Learning");

    /// <summary>
    /// Daily writes reuse ByteFormatter's decimal units.
    /// </summary>
    public string WritesDisplay => AverageHostWritesPerDay is { } writes
        ? TextCatalog.Format("{0}/day", ByteFormatter.Format(writes))
        : TextCatalog.Get("Not reported");

    public string Summary { get; init; } = TextCatalog.Get("More history is needed before a responsible forecast can be calculated.");
}
