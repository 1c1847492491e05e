/*
 * Holds one SMART attribute and derives its health state from its normalized value, threshold and
 * raw count.
 */
using MongooseDriveMonitor.Core.Services;

namespace MongooseDriveMonitor.Core.Models;

public sealed class SmartAttributeSnapshot
{
    public byte Id { get; init; }

    public string HexId => Id.ToString("X2");

    public string Name { get; init; } = "Vendor attribute";

    public byte Current { get; init; }

    public byte Worst { get; init; }

    public byte? Threshold { get; init; }

    public ulong RawValue { get; init; }

    public bool IsPreFailure { get; init; }

    public bool IsOnline { get; init; }

    /// <summary>
    /// A missing or zero threshold never fails; otherwise current at or below threshold fails, e.g.
    /// current 10 with threshold 10.
    /// </summary>
    public bool IsFailing => Threshold is > 0 && Current <= Threshold;

    /// <summary>
    /// Failing takes precedence. IDs 0x05, 0xC5, 0xC6 and 0xC7 with a nonzero raw value give
    /// Attention, and any remaining attribute without a threshold is Unknown.
    /// </summary>
    public HealthState State => IsFailing
        ? HealthState.Critical
        : Id is 0x05 or 0xC5 or 0xC6 or 0xC7 && RawValue > 0
            ? HealthState.Attention
            : Threshold is null ? HealthState.Unknown : HealthState.Good;

    public string ThresholdDisplay => Threshold?.ToString() ?? "—";
}
