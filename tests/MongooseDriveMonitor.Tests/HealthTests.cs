/*
 * Checks how HealthEvaluator turns a DriveSnapshot's raw signals into a state, a 0–100 score, a
 * summary, per-metric rows and low-space flags. It also checks how the evaluated snapshots feed
 * ReportService, DriveAssessmentService, BuildAlerts and HealthRecoveryTracker. Every test
 * evaluates against a default AppSettings, so the thresholds in play are the defaults. Evaluate
 * writes its results into the snapshot it is given, so assertions read them straight off the same
 * object. Evaluation has to run before reports or alerts are built from those results.
 */
using MongooseDriveMonitor.Core.Models;
using MongooseDriveMonitor.Core.Services;

namespace MongooseDriveMonitor.Tests;

public sealed class HealthTests
{
    private readonly HealthEvaluator _evaluator = new();

    [Fact]
    public void ExampleDrivesAreEvaluatedAndReportedWithSerialsHidden()
    {
        // Evaluate fills in state, score and summary on both fixtures, and the report below prints
        // those values, so this loop must run first.
        DriveSnapshot[] drives = [Drives.Healthy(), Drives.Warm()];
        foreach (var drive in drives) _evaluator.Evaluate(drive, new AppSettings());

        var report = new ReportService().BuildTextReport(drives, DateTimeOffset.Now, "Test");

        // The report keeps the model name and the computed scores, but neither fixture's serial
        // number may appear, because identifiers are hidden unless the caller asks for them.
        Assert.Contains("Disk 0: Contoso NVMe 1TB", report);
        Assert.Contains("Health: Healthy (96/100)", report);
        Assert.Contains("Health: Needs attention (70/100)", report);
        Assert.DoesNotContain("SN-HEALTHY-0001", report);
        Assert.DoesNotContain("SN-WARM-0002", report);
        // For the warm fixture, recommendations come back in a fixed order: cooling first, then
        // free space, then telemetry coverage.
        var codes = new DriveAssessmentService().Recommend(drives[1], new AppSettings()).Select(a => a.Code);
        Assert.Equal(["cooling", "space", "coverage"], codes);
    }

    [Fact]
    public void WorstSignalSetsStateScoreSummaryMetricsAndLowSpace()
    {
        // The two volumes sit on either side of the default low-space line: 100 of 1000 bytes free
        // (10%) is flagged, while 101 (10.1%) is not.
        var drive = new DriveSnapshot
        {
            ReportedHealth = "Healthy", TemperatureCelsius = 63, WearPercent = 85,
            Volumes = [new() { SizeBytes = 1000, FreeBytes = 100 }, new() { SizeBytes = 1000, FreeBytes = 101 }],
        };

        _evaluator.Evaluate(drive, new AppSettings());

        // At 63°C with 85% wear the drive drops to Attention with a score of 15, even though
        // Windows still reports Healthy, and the summary names both signals.
        Assert.Equal(HealthState.Attention, drive.HealthState);
        Assert.Equal(15, drive.HealthScore);
        Assert.Equal("Temperature is elevated at 63°C; estimated wear is 85%.", drive.HealthSummary);
        Assert.Equal([true, false], drive.Volumes.Select(v => v.IsLowSpace));
        // Each signal also becomes a metric row with its own state. A signal the snapshot never
        // set, such as power-on hours, shows as Not reported with Unknown state.
        var temperature = drive.Metrics.Single(m => m.Name == "Temperature");
        Assert.Equal(("63 °C", HealthState.Attention), (temperature.Value, temperature.State));
        var hours = drive.Metrics.Single(m => m.Name == "Power-on hours");
        Assert.Equal(("Not reported", HealthState.Unknown), (hours.Value, hours.State));
    }

    /// <summary>
    /// Any one of four signals alone makes the drive Critical with a score no higher than 30:
    /// Windows reporting Unhealthy, 75°C, an attribute whose current value 10 is below its
    /// threshold 50, or a failed self-test.
    /// </summary>
    [Theory]
    [InlineData("Unhealthy", null, false, false)]
    [InlineData("Healthy", 75, false, false)]
    [InlineData("Healthy", null, true, false)]
    [InlineData("Healthy", null, false, true)]
    public void CriticalSignalsMakeTheDriveCritical(string reported, int? temperature, bool failingAttribute, bool failedSelfTest)
    {
        var drive = new DriveSnapshot
        {
            ReportedHealth = reported, TemperatureCelsius = temperature,
            SmartAttributes = failingAttribute ? [new() { Id = 0x0A, Current = 10, Threshold = 50 }] : [],
            SelfTest = new SelfTestStatus { State = failedSelfTest ? SelfTestState.Failed : SelfTestState.Completed },
        };

        _evaluator.Evaluate(drive, new AppSettings());

        Assert.Equal(HealthState.Critical, drive.HealthState);
        Assert.InRange(drive.HealthScore, 0, 30);
    }

    [Fact]
    public void ErrorCountingAttributesCapTheScoreByKindAndWarmDrivesLosePoints()
    {
        // Pending sectors count by their raw value even though current 100 is well above threshold
        // 0. A raw count of 1234 caps the score at 40 in Attention, and the summary names the
        // count. A drive at 50°C stays Good but loses 5 points.
        var pending = new DriveSnapshot { SmartAttributes = [new() { Id = 0xC5, Name = "Current pending sectors", Current = 100, Threshold = 0, RawValue = 1234 }] };
        var warm = new DriveSnapshot { TemperatureCelsius = 50 };

        _evaluator.Evaluate(pending, new AppSettings());
        _evaluator.Evaluate(warm, new AppSettings());

        Assert.Equal((HealthState.Attention, 40), (pending.HealthState, pending.HealthScore));
        Assert.Equal("Current pending sectors: 1,234.", pending.HealthSummary);
        Assert.Equal((HealthState.Good, 95), (warm.HealthState, warm.HealthScore));
    }

    [Fact]
    public void DriveWithoutTelemetryIsUnknown()
    {
        // With nothing but an Unknown reported health there is nothing to score.
        var drive = new DriveSnapshot { ReportedHealth = "Unknown" };

        _evaluator.Evaluate(drive, new AppSettings());

        // The score is 0 but is displayed as a dash, so a missing reading never shows as 0/100.
        Assert.Equal((HealthState.Unknown, 0, "—"), (drive.HealthState, drive.HealthScore, drive.HealthScoreDisplay));
        Assert.StartsWith("The device did not expose health telemetry.", drive.HealthSummary);
    }

    [Fact]
    public void AlertsCarryTheirRecommendedAction()
    {
        // Three drives: one with a SMART failure prediction, one with a volume at 1% free, and one
        // with no problem. Only the first two raise alerts, listed in drive order.
        var critical = new DriveSnapshot { Id = "a", ReportedHealth = "Healthy", SmartPredictsFailure = true };
        var full = new DriveSnapshot { Id = "b", ReportedHealth = "Healthy", Volumes = [new() { DriveLetter = "E:", SizeBytes = 1000, FreeBytes = 10 }] };
        var good = new DriveSnapshot { Id = "c", ReportedHealth = "Healthy" };
        DriveSnapshot[] drives = [critical, full, good];
        foreach (var drive in drives) _evaluator.Evaluate(drive, new AppSettings());

        var alerts = _evaluator.BuildAlerts(drives);

        Assert.Equal(2, alerts.Count);
        // An alert id joins the drive id, the kind of check and the detail. For a volume the
        // detail includes its drive letter, which is why E: produces the doubled colon in
        // b:volume:E::space.
        Assert.Equal(("a:health:Critical", "Health", "Health", "Immediate attention recommended"), (alerts[0].Id, alerts[0].Kind, alerts[0].Metric, alerts[0].Title));
        Assert.StartsWith("Preserve any files you need", alerts[0].RecommendedAction);
        Assert.Equal(("b:volume:E::space", "Capacity", "FreeSpace", "E: is running low on space"), (alerts[1].Id, alerts[1].Kind, alerts[1].Metric, alerts[1].Title));
    }

    [Fact]
    public void CoverageAndRecommendationsFollowTheSignals()
    {
        var assessment = new DriveAssessmentService();
        var ssd = new DriveSnapshot { MediaType = "SSD", ReportedHealth = "Healthy", TemperatureCelsius = 40 };
        var failing = new DriveSnapshot { ReportedHealth = "Healthy", MediaErrors = 3, SmartPredictsFailure = true, HealthState = HealthState.Critical };
        var complete = Drives.Healthy();
        complete.HealthState = HealthState.Good;

        var coverage = assessment.Coverage(ssd);

        // Reported health and a temperature make two of the five signal groups. SSD wear is listed
        // as missing because the media type is SSD.
        Assert.Equal(["Windows health", "Temperature"], coverage.Available);
        Assert.Equal(["Error counters", "Hardware failure flags", "SSD wear"], coverage.Missing);
        Assert.Equal("2/5 signal groups available", coverage.Summary);
        var actions = assessment.Recommend(failing, new AppSettings());
        // A failure prediction with media errors puts a Critical backup recommendation first.
        Assert.Equal(("backup", HealthState.Critical), (actions[0].Code, actions[0].State));
        // A Good drive that reports every signal only needs routine monitoring.
        Assert.Equal(["monitor"], assessment.Recommend(complete, new AppSettings()).Select(a => a.Code));
        var attention = new DriveSnapshot { ReportedHealth = "Degraded", HealthState = HealthState.Attention };
        // A Degraded report with no telemetry asks for a review and flags the coverage gap.
        Assert.Equal(["review", "coverage"], assessment.Recommend(attention, new AppSettings()).Select(a => a.Code));
    }

    [Fact]
    public void RecoveryIsReportedOnceWhenAFlaggedDriveTurnsGood()
    {
        var tracker = new HealthRecoveryTracker();
        var hot = new DriveSnapshot { Id = "d", HealthState = HealthState.Attention };
        var cooled = new DriveSnapshot { Id = "d", HealthState = HealthState.Good };
        var full = new DriveSnapshot { Id = "d", HealthState = HealthState.Good, Volumes = [new() { IsLowSpace = true }] };

        // Attention is remembered for id d. A Good drive with a low-space volume is not yet a
        // recovery. The first clean Good reports d once, and repeating it reports nothing because
        // the flag was cleared.
        Assert.Empty(tracker.Observe([hot]));
        Assert.Empty(tracker.Observe([full]));
        Assert.Equal(["d"], tracker.Observe([cooled]));
        Assert.Empty(tracker.Observe([cooled]));
    }
}
