/*
 * Carries one SMART reading for a numbered disk: capture time defaulting to now, a nullable
 * failure prediction, an optional warning, a provider name and attributes.
 */
namespace MongooseDriveMonitor.Core.Models;

public sealed class EnhancedSmartResult
{
    public DateTimeOffset CapturedAt { get; init; } = DateTimeOffset.Now;

    public int DiskNumber { get; init; }

    public bool? PredictsFailure { get; init; }

    public string? Warning { get; init; }

    public string Provider { get; init; } = "Windows SMART";

    public List<SmartAttributeSnapshot> Attributes { get; init; } = [];
}
