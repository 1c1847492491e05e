/*
 * Groups the reported storage pools, virtual disks and enclosures, with each list starting empty.
 */
using MongooseDriveMonitor.Core.Services;

namespace MongooseDriveMonitor.Core.Models;

public sealed class StorageTopology
{
    public List<StoragePoolSnapshot> Pools { get; init; } = [];

    public List<VirtualDiskSnapshot> VirtualDisks { get; init; } = [];

    public List<EnclosureSnapshot> Enclosures { get; init; } = [];

    /// <summary>
    /// Enclosures are ignored here, so with no pools and no virtual disks the none-reported message
    /// appears even when enclosures exist.
    /// </summary>
    public string Summary => Pools.Count == 0 && VirtualDisks.Count == 0
        ? TextCatalog.Get("No Storage Spaces or RAID virtual disks were reported.")
        : TextCatalog.Format("{0} storage pools · {1} virtual disks", Pools.Count, VirtualDisks.Count);
}
