/*
 * Describes one named reliability reading with a formatted value, a raw value and a health state,
 * defaulting to dashes, Unknown and a not-reported description.
 */
namespace MongooseDriveMonitor.Core.Models;

public sealed class ReliabilityMetric
{
    public string Id { get; init; } = "—";

    public string Name { get; init; } = "Unknown metric";

    public string Value { get; init; } = "—";

    public string RawValue { get; init; } = "—";

    public HealthState State { get; init; } = HealthState.Unknown;

    public string Description { get; init; } = "Not reported by this device.";
}
