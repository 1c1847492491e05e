/*
 * Describes one virtual disk's name, status, size, resiliency and provisioning, with text
 * placeholders for unset fields and size formatted through ByteFormatter.
 */
namespace MongooseDriveMonitor.Core.Models;

public sealed class VirtualDiskSnapshot
{
    public string Name { get; init; } = "Virtual disk";

    public string HealthStatus { get; init; } = "Unknown";

    public string OperationalStatus { get; init; } = "Unknown";

    public ulong SizeBytes { get; init; }

    public string CapacityDisplay => ByteFormatter.Format(SizeBytes);

    public string Resiliency { get; init; } = "Unknown";

    public string Provisioning { get; init; } = "Unknown";
}
