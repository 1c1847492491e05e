/*
 * Describes one storage pool's total and allocated capacity, both shown through ByteFormatter,
 * plus status strings defaulting to "Unknown".
 */
namespace MongooseDriveMonitor.Core.Models;

public sealed class StoragePoolSnapshot
{
    public string Name { get; init; } = "Storage pool";

    public ulong SizeBytes { get; init; }

    public string CapacityDisplay => ByteFormatter.Format(SizeBytes);

    public ulong AllocatedBytes { get; init; }

    public string AllocatedDisplay => ByteFormatter.Format(AllocatedBytes);

    public string HealthStatus { get; init; } = "Unknown";

    public string OperationalStatus { get; init; } = "Unknown";
}
