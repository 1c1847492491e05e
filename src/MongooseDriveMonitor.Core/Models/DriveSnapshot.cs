/*
 * Describes one physical disk. Identity and geometry are fixed at creation through init
 * properties, while health, temperature, wear and counter values stay settable after construction.
 * Computed display properties turn these into localized strings and show a dash or "Not reported"
 * when a nullable value is absent. The nested lists of volumes, metrics, history points and SMART
 * attributes start empty rather than null.
 */
using MongooseDriveMonitor.Core.Services;

namespace MongooseDriveMonitor.Core.Models;

public sealed class DriveSnapshot
{
    /// <summary>
    /// Unless an initializer supplies one, each instance gets a fresh 32-character hex GUID with no
    /// dashes, so two snapshots of the same disk have different Ids by default.
    /// </summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("N");

    public int? DiskNumber { get; init; }

    public string DisplayIndex => DiskNumber.HasValue ? TextCatalog.Format("Disk {0}", DiskNumber.Value) : TextCatalog.Get("Physical disk");

    public string Model { get; init; } = "Unknown storage device";

    public string SerialNumber { get; init; } = "Not reported";

    public string FirmwareVersion { get; init; } = "Not reported";

    public ulong SizeBytes { get; init; }

    public string CapacityDisplay => ByteFormatter.Format(SizeBytes);

    public string MediaType { get; init; } = "Unknown";

    public string BusType { get; init; } = "Unknown";

    public string PartitionStyle { get; init; } = "Unknown";

    public uint? LogicalSectorSize { get; init; }

    public uint? PhysicalSectorSize { get; init; }

    public string PhysicalLocation { get; init; } = "Not reported";

    public string OperationalStatus { get; init; } = "Unknown";

    public string ReportedHealth { get; init; } = "Unknown";

    public HealthState HealthState { get; set; } = HealthState.Unknown;

    public int HealthScore { get; set; }

    /// <summary>
    /// An Unknown state shows a dash, so the default score of 0 is never displayed as a real score.
    /// </summary>
    public string HealthScoreDisplay => HealthState == HealthState.Unknown ? "—" : HealthScore.ToString(TextCatalog.Culture);

    public string HealthSummary { get; set; } = "Waiting for device data";

    public int? TemperatureCelsius { get; set; }

    public string TemperatureDisplay => TemperatureCelsius is { } value ? value + "°C" : "—";

    public int? TemperatureMaximumCelsius { get; set; }

    public int? WearPercent { get; set; }

    public ulong? PowerOnHours { get; set; }

    /// <summary>
    /// Hours are rendered as years, days or hours through DurationFormatter.
    /// </summary>
    public string PowerOnDisplay => PowerOnHours is not null ? DurationFormatter.FormatHours(PowerOnHours.Value) : TextCatalog.Get("Not reported");

    public ulong? MediaErrors { get; set; }

    public ulong? UnsafeShutdowns { get; set; }

    public ulong? HostWritesBytes { get; set; }

    /// <summary>
    /// Life remaining is 100 minus wear, clamped to 0..100: wear 35 shows 65%, and wear 120 shows
    /// 0% rather than a negative value.
    /// </summary>
    public string LifeRemainingDisplay => WearPercent is { } wear
        ? Math.Clamp(100 - wear, 0, 100) + "%"
        : TextCatalog.Get("Not reported");

    public ulong? ReadErrorsTotal { get; init; }

    public ulong? ReadErrorsUncorrected { get; init; }

    public ulong? WriteErrorsTotal { get; init; }

    public ulong? WriteErrorsUncorrected { get; init; }

    public ulong? ReadLatencyMaxMs { get; init; }

    public ulong? WriteLatencyMaxMs { get; init; }

    public uint? StartStopCycles { get; init; }

    public uint? LoadUnloadCycles { get; init; }

    public uint? SpindleSpeedRpm { get; init; }

    public bool? SmartPredictsFailure { get; set; }

    public int? NvmeCriticalWarning { get; set; }

    public int? NvmeAvailableSparePercent { get; set; }

    public List<VolumeSnapshot> Volumes { get; init; } = [];

    public List<ReliabilityMetric> Metrics { get; set; } = [];

    public List<HistoryPoint> History { get; set; } = [];

    public List<SmartAttributeSnapshot> SmartAttributes { get; set; } = [];

    public EnduranceForecast EnduranceForecast { get; set; } = new();

    public SelfTestStatus SelfTest { get; set; } = new();

    public string InterfaceDisplay => BusType + " · " + MediaType;

    public bool IsBoot { get; init; }

    public bool IsSystem { get; init; }

    /// <summary>
    /// Boot is checked first, so a disk flagged as both boot and system is labelled a boot drive.
    /// </summary>
    public string RoleDisplay => IsBoot
        ? TextCatalog.Get("Boot drive")
        : IsSystem
            ? TextCatalog.Get("System drive")
            : TextCatalog.Get("Data drive");

    /// <summary>
    /// Any state other than Good, Attention or Critical falls through to the Unknown label.
    /// </summary>
    public string HealthLabel => HealthState switch
    {
        HealthState.Good => TextCatalog.Get("Healthy"),
        HealthState.Attention => TextCatalog.Get("Needs attention"),
        HealthState.Critical => TextCatalog.Get("Critical"),
        _ => TextCatalog.Get("Unknown"),
    };
}
