using MongooseDriveMonitor.Core.Models;

namespace MongooseDriveMonitor.Tests;

/// <summary>Drives shared by the library tests, as the README's example sets them up.</summary>
internal static class Drives
{
    public static DriveSnapshot Healthy() => new()
    {
        DiskNumber = 0, Model = "Contoso NVMe 1TB", SerialNumber = "SN-HEALTHY-0001", BusType = "NVMe", MediaType = "SSD",
        SizeBytes = 1_000_000_000_000, ReportedHealth = "Healthy", TemperatureCelsius = 38, WearPercent = 4, MediaErrors = 0,
        NvmeCriticalWarning = 0,
        Volumes = [new() { DriveLetter = "C:", Label = "Games", FileSystem = "NTFS", SizeBytes = 1000, FreeBytes = 600 }],
    };

    public static DriveSnapshot Warm() => new()
    {
        DiskNumber = 1, Model = "Fabrikam HDD 4TB", SerialNumber = "SN-WARM-0002", BusType = "SATA", MediaType = "HDD",
        SizeBytes = 4_000_000_000_000, ReportedHealth = "Healthy", TemperatureCelsius = 63, PhysicalLocation = "Bay 2",
        SmartAttributes = [new() { Id = 0x05, Name = "Reallocated sectors", Current = 98, Worst = 98, Threshold = 36, RawValue = 24 }],
        Volumes = [new() { DriveLetter = "D:", Label = "Archive", FileSystem = "NTFS", SizeBytes = 1000, FreeBytes = 50 }],
    };
}
