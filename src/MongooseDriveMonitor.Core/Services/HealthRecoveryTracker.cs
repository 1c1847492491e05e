using MongooseDriveMonitor.Core.Models;

namespace MongooseDriveMonitor.Core.Services;

/// <summary>
/// Groups a healthy return from a state that the user may have acted on separately from
/// ordinary periodic monitoring updates.
/// </summary>
public sealed class HealthRecoveryTracker
{
    /// <summary>
    /// Ids of drives that were in Attention or Critical, or had a low-space volume, on the previous
    /// Observe call.
    /// </summary>
    private HashSet<string> _affected = new(StringComparer.Ordinal);

    /// <summary>
    /// Returns drives that were flagged last time and are now Good with no low-space volume. The
    /// flagged set is then replaced by this call's flags.
    /// </summary>
    public IReadOnlyList<string> Observe(IEnumerable<DriveSnapshot> drives)
    {
        // The input is materialized because it is enumerated twice.
        var drivesList = drives.ToList();
        // Recovery is computed from the previous set before that set is overwritten. Reversing
        // these steps would compare drives against themselves.
        var recovered = drivesList.Where(d =>
            _affected.Contains(d.Id) &&
            d.HealthState == HealthState.Good &&
            !d.Volumes.Any(v => v.IsLowSpace))
            .Select(d => d.Id)
            .ToArray();
        _affected = drivesList
            .Where(d => d.HealthState is HealthState.Attention or HealthState.Critical ||
                        d.Volumes.Any(v => v.IsLowSpace))
            .Select(d => d.Id)
            .ToHashSet(StringComparer.Ordinal);
        return recovered;
    }
}
