/*
 * Checks the text, JSON, CSV and HTML reports built from evaluated fixture drives. Above all, it
 * checks that serial numbers, ids, locations and volume labels become [hidden] unless
 * includeIdentifiers is set. Evaluated runs HealthEvaluator first because the reports print the
 * state, score and summary that only evaluation fills in. A fixed UTC capture time keeps
 * timestamps and CSV rows exact.
 */
using System.Text.Json;
using MongooseDriveMonitor.Core.Models;
using MongooseDriveMonitor.Core.Services;

namespace MongooseDriveMonitor.Tests;

public sealed class ReportTests
{
    private static readonly DateTimeOffset Captured = new(2026, 3, 4, 5, 6, 7, TimeSpan.Zero);

    private static DriveSnapshot[] Evaluated()
    {
        DriveSnapshot[] drives = [Drives.Healthy(), Drives.Warm()];
        foreach (var drive in drives) new HealthEvaluator().Evaluate(drive, new AppSettings());
        return drives;
    }

    [Fact]
    public void TextReportHidesIdentifiersWhereverTheyAppearButKeepsPlaceholders()
    {
        var drives = Evaluated();
        // Bay 2 is one of the fixtures' identifier values, so placing it in the free-text summary
        // checks that redaction reaches every field, not only the identifier properties.
        drives[0].HealthSummary = "Moved from Bay 2";

        var hidden = new ReportService().BuildTextReport(drives, Captured, "Test");
        var shown = new ReportService().BuildTextReport(drives, Captured, "Test", includeIdentifiers: true);

        Assert.Contains("Assessment: Moved from [hidden]", hidden);
        // The serial is hidden, but placeholders such as Not reported are printed as they are.
        Assert.Contains("Serial: [hidden] | Firmware: Not reported", hidden);
        // With identifiers hidden, a volume is named by its position instead of its letter and
        // label. The report with identifiers keeps D: and Archive.
        Assert.Contains("  Volume 1 — 950 B used of 1 KB (NTFS)", hidden);
        foreach (var secret in new[] { "SN-HEALTHY-0001", "SN-WARM-0002", "Games", "Archive", "Bay 2" })
            Assert.DoesNotContain(secret, hidden);
        Assert.Contains("Serial: SN-WARM-0002", shown);
        Assert.Contains("  D:  Archive — 950 B used of 1 KB (NTFS)", shown);
    }

    [Fact]
    public void JsonReportHidesIdentifiersUnlessAskedFor()
    {
        var drives = Evaluated();

        var hidden = new ReportService().BuildJsonReport(drives, Captured, "Test");
        var shown = new ReportService().BuildJsonReport(drives, Captured, "Test", includeIdentifiers: true);

        var root = JsonDocument.Parse(hidden).RootElement;
        Assert.False(root.GetProperty("includeIdentifiers").GetBoolean());
        var drive = root.GetProperty("drives")[1];
        // In JSON the identifier properties keep their names but carry [hidden], while
        // non-identifying fields such as the model stay unchanged.
        Assert.All(new[] { "Id", "SerialNumber", "PhysicalLocation" }, name => Assert.Equal("[hidden]", drive.GetProperty(name).GetString()));
        Assert.Equal("[hidden]", drive.GetProperty("Volumes")[0].GetProperty("Label").GetString());
        Assert.Equal("Fabrikam HDD 4TB", drive.GetProperty("Model").GetString());
        foreach (var secret in new[] { drives[1].Id, "SN-WARM-0002", "Archive", "Bay 2" })
            Assert.DoesNotContain(secret, hidden);
        // With includeIdentifiers set, the same properties carry their real values.
        Assert.Contains("\"SerialNumber\": \"SN-WARM-0002\"", shown);
        Assert.Contains("\"Label\": \"Archive\"", shown);
    }

    [Fact]
    public void HistoryCsvListsSamplesOldestFirstWithEmptyFieldsForMissingValues()
    {
        HistoryPoint[] points =
        [
            new() { Timestamp = Captured.AddHours(1), HealthScore = 90, TemperatureCelsius = 41, HostWritesBytes = 1234567890123 },
            new() { Timestamp = Captured, HealthScore = 100, WearPercent = 3, UnsafeShutdowns = 2 },
        ];

        // The points are given newest first, but the CSV lists them oldest first and leaves
        // missing values as empty fields. Every row ends with CRLF, so splitting gives a header,
        // two rows and a trailing empty string.
        var lines = new ReportService().BuildHistoryCsv(points).Split("\r\n");

        Assert.Equal(4, lines.Length);
        Assert.Equal("timestamp,temperature_celsius,health_score,wear_percent,host_writes_bytes,read_errors,write_errors,media_errors,unsafe_shutdowns", lines[0]);
        Assert.Equal("2026-03-04T05:06:07.0000000+00:00,,100,3,,,,,2", lines[1]);
        Assert.Equal("2026-03-04T06:06:07.0000000+00:00,41,90,,1234567890123,,,,", lines[2]);
        Assert.Equal("", lines[3]);
    }

    [Fact]
    public void HtmlReportEncodesRedactsChartsAndKeepsEachDrivesTimeline()
    {
        var drives = Evaluated();
        // Two history samples give the warm drive a chart path with one move and one line segment.
        drives[1].History = [new() { Timestamp = Captured, TemperatureCelsius = 55, HealthScore = 80 }, new() { Timestamp = Captured.AddHours(1), TemperatureCelsius = 63, HealthScore = 70 }];
        drives[0].HealthSummary = "Cache <off> on SN-HEALTHY-0001";
        // Only events whose drive id matches appear in that drive's section. The healthy drive has
        // none and gets the empty-period message.
        TimelineEvent[] timeline =
        [
            new("1", drives[1].Id, Captured, "Health", "Drive needs attention", "Seen in Archive", HealthState.Attention),
            new("2", "other", Captured, "Health", "Elsewhere", "Not this drive", HealthState.Good),
        ];

        var html = new VisualReportService().Build(drives, new AppSettings(), Captured, timeline);

        Assert.Contains("<section class=\"Attention\"><h2>Fabrikam HDD 4TB</h2>", html);
        // The summary is both HTML-escaped and redacted.
        Assert.Contains("Cache &lt;off&gt; on [hidden]", html);
        Assert.Contains("<strong>Check cooling and ventilation</strong>", html);
        Assert.Contains("<path d=\" M40 160 L530 30\"", html);
        Assert.Contains("Seen in [hidden]", html);
        Assert.DoesNotContain("Not this drive", html);
        Assert.Contains("No recorded events in this period.", html);
        Assert.DoesNotContain("SN-WARM-0002", html);
    }
}
