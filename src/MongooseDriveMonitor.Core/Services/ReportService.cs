/*
 * Turns drive snapshots into plain-text and JSON health reports, and turns history points into a
 * CSV time series. The text report starts with a header and then writes one section per drive.
 * Unless identifiers are requested, serials and volume names are swapped out while each line is
 * written, and the finished text then goes through ReportPrivacy.RedactText. The JSON report hands
 * the same privacy flag to ReportPrivacy.Serialize. The class keeps no state, so the three methods
 * can be called in any order.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Linq;
using MongooseDriveMonitor.Core.Models;
namespace MongooseDriveMonitor.Core.Services;

public sealed class ReportService
{
    public string BuildTextReport(IEnumerable<DriveSnapshot> drives, DateTimeOffset capturedAt, string source, bool includeIdentifiers = false)
    {
        // The input is copied to a list once because it is read twice: by the section loop and by
        // the redaction list built at the end.
        var snapshots = drives.ToList();
        var builder = new StringBuilder();
        builder.AppendLine("Mongoose Drive Monitor — STORAGE HEALTH REPORT");
        builder.AppendLine($"Generated: {capturedAt:yyyy-MM-dd HH:mm:ss zzz}");
        builder.AppendLine($"Source: {source}");
        builder.AppendLine(includeIdentifiers ? "Privacy: device identifiers included." : "Privacy: serial numbers and volume labels hidden.");
        builder.AppendLine("Health reflects available counters; it is not a guarantee against failure. Keep tested backups.");
        builder.AppendLine(new string('=', 72));
        foreach (var drive in snapshots)
        {
            builder.AppendLine();
            builder.AppendLine($"{drive.DisplayIndex}: {drive.Model}");
            builder.AppendLine($"Health: {drive.HealthLabel} ({drive.HealthScoreDisplay}/100)");
            builder.AppendLine($"Assessment: {drive.HealthSummary}");
            builder.AppendLine($"Capacity: {drive.CapacityDisplay} | Interface: {drive.InterfaceDisplay}");
            builder.AppendLine($"Temperature: {drive.TemperatureDisplay} | Life remaining: {drive.LifeRemainingDisplay}");
            builder.AppendLine($"Serial: {(includeIdentifiers ? drive.SerialNumber : ReportPrivacy.Hidden)} | Firmware: {drive.FirmwareVersion}");
            builder.AppendLine($"Power-on time: {drive.PowerOnDisplay}");
            builder.AppendLine($"Host writes: {(drive.HostWritesBytes.HasValue ? ByteFormatter.Format(drive.HostWritesBytes.Value) : "Not reported")}");
            builder.AppendLine($"Endurance forecast: {drive.EnduranceForecast.Summary}");
            builder.AppendLine($"Last self-test: {drive.SelfTest.State} — {drive.SelfTest.Summary}");
            builder.AppendLine("Reliability counters:");
            foreach (var metric in drive.Metrics)
            {
                // The negative widths left-align the id in 3 characters and the name in 30. Longer
                // values are not cut; they push the later columns to the right.
                builder.AppendLine($"  {metric.Id,-3} {metric.Name,-30} {metric.Value}");
            }
            if (drive.SmartAttributes.Count > 0)
            {
                builder.AppendLine("ATA SMART attributes:");
                foreach (var attribute in drive.SmartAttributes)
                {
                    // Current, worst and threshold are right-aligned to width 3, so values up to
                    // 999 line up in a column.
                    builder.AppendLine($"  {attribute.HexId} {attribute.Name,-32} current {attribute.Current,3} worst {attribute.Worst,3} threshold {attribute.ThresholdDisplay,3} raw {attribute.RawValue}");
                }
            }
            if (drive.Volumes.Count > 0)
            {
                builder.AppendLine("Volumes:");
                for (var index = 0; index < drive.Volumes.Count; index++)
                {
                    var volume = drive.Volumes[index];
                    // In hidden mode a volume is named by its 1-based position, so the second
                    // volume prints as "Volume 2" instead of its display name.
                    builder.AppendLine($"  {(includeIdentifiers ? volume.DisplayName : $"Volume {index + 1}")} — {volume.UsageDisplay} ({volume.FileSystem})");
                }
            }
        }
        // With identifiers hidden, the whole text is passed to ReportPrivacy.RedactText along with
        // each drive's Id, SerialNumber and PhysicalLocation and every volume Label. With
        // identifiers shown, the text is returned exactly as built.
        return includeIdentifiers ? builder.ToString() : ReportPrivacy.RedactText(builder.ToString(), snapshots.SelectMany(d => new[] { d.Id, d.SerialNumber, d.PhysicalLocation }.Concat(d.Volumes.Select(v => v.Label))));
    }

    /// <summary>
    /// The anonymous object fixes the top-level layout, and three of its members take their names
    /// from the parameters. The raw drive sequence and the privacy flag both go to
    /// ReportPrivacy.Serialize.
    /// </summary>
    public string BuildJsonReport(IEnumerable<DriveSnapshot> drives, DateTimeOffset capturedAt, string source, bool includeIdentifiers = false) => ReportPrivacy.Serialize(new
    {
        Application = "Mongoose Drive Monitor",
        SchemaVersion = 1,
        includeIdentifiers,
        capturedAt,
        source,
        drives
    }, includeIdentifiers);

    public string BuildHistoryCsv(IEnumerable<HistoryPoint> points)
    {
        // The column order in this header must match the Append chain below. Rows end in CRLF,
        // like the header.
        var builder = new StringBuilder("timestamp,temperature_celsius,health_score,wear_percent,host_writes_bytes,read_errors,write_errors,media_errors,unsafe_shutdowns\r\n");
        foreach (var point in points.OrderBy(point => point.Timestamp))
        {
            // A null nullable value appends nothing, which leaves an empty cell such as "…,,…".
            // HealthScore is never nullable, so it is always filled. The "O" format keeps the
            // timestamp's offset, and the invariant culture keeps the output the same whatever the
            // user's culture.
            builder.Append(point.Timestamp.ToString("O", CultureInfo.InvariantCulture)).Append(',')
                .Append(point.TemperatureCelsius?.ToString(CultureInfo.InvariantCulture)).Append(',')
                .Append(point.HealthScore.ToString(CultureInfo.InvariantCulture)).Append(',')
                .Append(point.WearPercent?.ToString(CultureInfo.InvariantCulture)).Append(',')
                .Append(point.HostWritesBytes?.ToString(CultureInfo.InvariantCulture)).Append(',')
                .Append(point.ReadErrors?.ToString(CultureInfo.InvariantCulture)).Append(',')
                .Append(point.WriteErrors?.ToString(CultureInfo.InvariantCulture)).Append(',')
                .Append(point.MediaErrors?.ToString(CultureInfo.InvariantCulture)).Append(',')
                .Append(point.UnsafeShutdowns?.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
        }
        return builder.ToString();
    }
}
