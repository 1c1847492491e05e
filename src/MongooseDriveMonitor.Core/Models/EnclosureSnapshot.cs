/*
 * Carries one storage enclosure's descriptive fields, with text placeholders for unset values and
 * a nullable slot count.
 */
namespace MongooseDriveMonitor.Core.Models;

public sealed class EnclosureSnapshot
{
    public string Name { get; init; } = "Storage enclosure";

    public string Manufacturer { get; init; } = "Unknown";

    public string Model { get; init; } = "Unknown";

    public string SerialNumber { get; init; } = "Not reported";

    public int? SlotCount { get; init; }

    public string HealthStatus { get; init; } = "Unknown";
}
