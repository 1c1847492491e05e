/*
 * Filters and sorts drive snapshots in three steps: an optional search, a health filter and a sort
 * option. The search term is trimmed and matched case-insensitively against drive fields and
 * volume fields. The filter and sort arguments are matched as exact labels; unrecognised values
 * leave the list unfiltered or order it by disk number. The Where steps are deferred, and ToList
 * runs them once at the end.
 */
using MongooseDriveMonitor.Core.Models;

namespace MongooseDriveMonitor.Core.Services
{
    public sealed class DriveCatalogService
    {
        public IReadOnlyList<DriveSnapshot> FilterAndSort(IEnumerable<DriveSnapshot> drives, string? search, string healthFilter, string sortOption)
        {
            IEnumerable<DriveSnapshot> filtered = drives;
            if (!string.IsNullOrWhiteSpace(search))
            {
                string term = search.Trim();
                filtered = filtered.Where(drive => Matches(drive, term));
            }

            // Each label keeps a single HealthState; any other string keeps every drive.
            filtered = healthFilter switch
            {
                "Healthy" => filtered.Where(drive => drive.HealthState == HealthState.Good),
                "Needs attention" => filtered.Where(drive => drive.HealthState == HealthState.Attention),
                "Critical" => filtered.Where(drive => drive.HealthState == HealthState.Critical),
                "Unknown" => filtered.Where(drive => drive.HealthState == HealthState.Unknown),
                _ => filtered
            };

            // Health orders Critical, Attention, Unknown, then Good, and breaks ties by disk
            // number. Drives without a disk number sort last through int.MaxValue. Temperature
            // puts drives with a reading first, hottest first.
            IOrderedEnumerable<DriveSnapshot> ordered = sortOption switch
            {
                "Name" => filtered.OrderBy(drive => drive.Model, StringComparer.CurrentCultureIgnoreCase),
                "Health" => filtered.OrderByDescending(drive => HealthRank(drive.HealthState)).ThenBy(drive => drive.DiskNumber ?? int.MaxValue),
                "Temperature" => filtered.OrderByDescending(drive => drive.TemperatureCelsius.HasValue).ThenByDescending(drive => drive.TemperatureCelsius),
                "Capacity" => filtered.OrderByDescending(drive => drive.SizeBytes),
                _ => filtered.OrderBy(drive => drive.DiskNumber ?? int.MaxValue)
            };

            return ordered.ToList();
        }

        private static bool Matches(DriveSnapshot drive, string term)
        {
            return Contains(drive.Model, term)
                || Contains(drive.SerialNumber, term)
                || Contains(drive.BusType, term)
                || Contains(drive.MediaType, term)
                || drive.DiskNumber?.ToString().Contains(term, StringComparison.OrdinalIgnoreCase) == true
                || drive.Volumes.Any(volume => Contains(volume.DriveLetter, term) || Contains(volume.Label, term) || Contains(volume.FileSystem, term));
        }

        /// <summary>
        /// Null fields never match.
        /// </summary>
        private static bool Contains(string? value, string term) => value?.Contains(term, StringComparison.CurrentCultureIgnoreCase) == true;

        /// <summary>
        /// Higher rank means more severe; Good and any state not listed rank 0.
        /// </summary>
        private static int HealthRank(HealthState state) => state switch
        {
            HealthState.Critical => 3,
            HealthState.Attention => 2,
            HealthState.Unknown => 1,
            _ => 0
        };
    }
}
