/*
 * Records one timestamped sample of a drive's temperature, health score and counters. The counters
 * are nullable, so an unreported value stays distinct from zero.
 */
namespace MongooseDriveMonitor.Core.Models;

public sealed class HistoryPoint
{
    public DateTimeOffset Timestamp { get; init; }

    public int? TemperatureCelsius { get; init; }

    public int HealthScore { get; init; }

    public bool? HealthKnown { get; init; }

    public ulong? ReadErrors { get; init; }

    public ulong? WriteErrors { get; init; }

    public int? WearPercent { get; init; }

    public ulong? HostWritesBytes { get; init; }

    public ulong? MediaErrors { get; init; }

    public ulong? UnsafeShutdowns { get; init; }
}
