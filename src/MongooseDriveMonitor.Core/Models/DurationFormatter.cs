/*
 * Renders hours as years from 365 days, whole days from 2 days, otherwise hours; 100 hours is
 * about 4.17 days and prints "4 days".
 */
using MongooseDriveMonitor.Core.Services;

namespace MongooseDriveMonitor.Core.Models;

public static class DurationFormatter
{
    public static string FormatHours(ulong hours)
    {
        // Clamping below TimeSpan.MaxValue keeps FromHours from overflowing on huge counters.
        var duration = TimeSpan.FromHours(Math.Min(hours, (ulong)(TimeSpan.MaxValue.TotalHours - 1d)));

        if (duration.TotalDays >= 365d)
        {
            return TextCatalog.Format("{0:0.0} years", duration.TotalDays / 365d);
        }

        if (duration.TotalDays >= 2d)
        {
            return TextCatalog.Format("{0:0} days", duration.TotalDays);
        }

        return TextCatalog.Format("{0:0} hours", duration.TotalHours);
    }
}
