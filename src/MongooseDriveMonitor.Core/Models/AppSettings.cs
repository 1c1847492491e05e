namespace MongooseDriveMonitor.Core.Models;

/// <summary>
/// The user's thresholds; settable because SettingsService deserializes them, and normalized
/// before any rule reads them.
/// </summary>
public sealed class AppSettings
{
    public int WarningTemperatureCelsius { get; set; } = 60;

    public int CriticalTemperatureCelsius { get; set; } = 70;

    public int WarningWearPercent { get; set; } = 80;

    public int LowSpaceWarningPercent { get; set; } = 10;

    /// <summary>
    /// Clamps hand-edited values into a usable range; the critical temperature always stays above
    /// the warning one, so the two levels never swap.
    /// </summary>
    public void Normalize()
    {
        WarningTemperatureCelsius = Math.Clamp(WarningTemperatureCelsius, 20, 100);
        CriticalTemperatureCelsius = Math.Clamp(CriticalTemperatureCelsius, WarningTemperatureCelsius + 1, 110);
        WarningWearPercent = Math.Clamp(WarningWearPercent, 0, 100);
        LowSpaceWarningPercent = Math.Clamp(LowSpaceWarningPercent, 0, 100);
    }
}
