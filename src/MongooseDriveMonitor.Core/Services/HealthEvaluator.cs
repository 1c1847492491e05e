/*
 * Scores one drive's reliability from its reported status, temperature, wear, error counters,
 * latency, SMART attributes and self-test result, then stores a state, a 0–100 score, a summary
 * sentence and a metric list on the snapshot. Each rule can only raise the state through Max or
 * lower the score through Math.Min, so the order of the rules changes only the order of the
 * summary's reasons. BuildAlerts reads the HealthState and HealthSummary that Evaluate wrote, so
 * Evaluate must run on each drive first. BuildAlerts uses RecommendAction to add a suggested next
 * step to each health alert.
 */
using MongooseDriveMonitor.Core.Models;

namespace MongooseDriveMonitor.Core.Services;

public sealed class HealthEvaluator
{
    public void Evaluate(DriveSnapshot drive, AppSettings settings)
    {
        // Normalize is called before any threshold is read, and it acts on the caller's settings
        // object, not a copy.
        settings.Normalize();
        foreach (var volume in drive.Volumes)
        {
            // Each volume's low-space flag is recomputed here, so a volume that has regained space
            // is cleared on the next evaluation.
            volume.IsLowSpace = IsLowSpace(volume, settings.LowSpaceWarningPercent);
        }
        var state = HealthState.Good;
        var score = 100;
        var reasons = new List<string>();

        var smartStatus = drive.ReportedHealth.Trim();
        // The critical words are tested before the warning words, so a status containing both
        // "failed" and "warning" counts as Critical. Matching is an ordinal, case-insensitive
        // substring search.
        if (ContainsAny(smartStatus, "unhealthy", "critical", "failed", "lost communication"))
        {
            state = HealthState.Critical;
            score = Math.Min(score, 20);
            // The status is lower-cased before the catalog lookup, so the key is the lower-case
            // form of whatever text Windows reported.
            reasons.Add(TextCatalog.Format("Windows reports {0}", TextCatalog.Get(smartStatus.ToLowerInvariant())));
        }
        else if (ContainsAny(smartStatus, "warning", "degraded"))
        {
            state = HealthState.Attention;
            score = Math.Min(score, 70);
            reasons.Add(TextCatalog.Format("Windows reports {0}", TextCatalog.Get(smartStatus.ToLowerInvariant())));
        }

        if (drive.TemperatureCelsius is { } temperature)
        {
            if (temperature >= settings.CriticalTemperatureCelsius)
            {
                state = HealthState.Critical;
                score = Math.Min(score, 30);
                reasons.Add(TextCatalog.Format("temperature is critically high at {0}°C", temperature));
            }
            else if (temperature >= settings.WarningTemperatureCelsius)
            {
                // Max keeps a Critical set by an earlier rule. Assigning Attention directly would
                // downgrade it.
                state = Max(state, HealthState.Attention);
                score = Math.Min(score, 70);
                reasons.Add(TextCatalog.Format("temperature is elevated at {0}°C", temperature));
            }
            else if (temperature > 45)
            {
                // Below the warning threshold, each degree above 45 costs one point, up to 12: at
                // 50°C the score drops to 95, and at 60°C or higher it drops to 88.
                score -= Math.Min(12, temperature - 45);
            }
        }

        if (drive.WearPercent is { } wear)
        {
            // Wear caps the score at its remaining life: 30% wear gives at most 70. A wear above
            // 100 clamps the cap to 0.
            score = Math.Min(score, Math.Clamp(100 - wear, 0, 100));
            if (wear >= 95)
            {
                state = HealthState.Critical;
                reasons.Add(TextCatalog.Format("estimated wear is {0}%", wear));
            }
            else if (wear >= settings.WarningWearPercent)
            {
                state = Max(state, HealthState.Attention);
                reasons.Add(TextCatalog.Format("estimated wear is {0}%", wear));
            }
        }

        // A counter that was not reported counts as zero, so only reported counters add to the
        // sum.
        var uncorrectedErrors = (drive.ReadErrorsUncorrected ?? 0) + (drive.WriteErrorsUncorrected ?? 0) + (drive.MediaErrors ?? 0);
        if (uncorrectedErrors > 0)
        {
            state = Max(state, HealthState.Attention);
            score = Math.Min(score, 60);
            reasons.Add(TextCatalog.Format("{0:N0} uncorrected I/O errors reported", uncorrectedErrors));
        }

        if (drive.ReadLatencyMaxMs > 10_000 || drive.WriteLatencyMaxMs > 10_000)
        {
            state = Max(state, HealthState.Attention);
            score = Math.Min(score, 75);
            reasons.Add(TextCatalog.Get("maximum I/O latency exceeded 10 seconds"));
        }

        // Any one of the three SMART or NVMe failure indicators is enough to force Critical.
        if (drive.SmartPredictsFailure is true ||
            drive.SmartAttributes.Any(attribute => attribute.IsFailing) ||
            drive.NvmeCriticalWarning is > 0)
        {
            state = HealthState.Critical;
            score = Math.Min(score, 20);
            reasons.Add(TextCatalog.Get("SMART reports a failure warning"));
        }

        // Only attributes with ID 5 or 197–199 and a non-zero raw value match, and each one adds
        // its own reason. IDs 197 and 198 cap the score at 40, while 5 and 199 cap it at 70.
        foreach (var attribute in drive.SmartAttributes.Where(a => a.RawValue != 0 && a.Id is 5 or (>= 197 and <= 199)))
        {
            state = Max(state, HealthState.Attention);
            score = Math.Min(score, attribute.Id is 197 or 198 ? 40 : 70);
            reasons.Add(TextCatalog.Format("{0}: {1:N0}", TextCatalog.Get(attribute.Name), attribute.RawValue));
        }

        // This is evaluated before the self-test rule and counts a failed self-test and a maximum
        // latency above 10 seconds themselves. Without that, a drive whose only signal is one of
        // them would be reset to Unknown below.
        bool hasTelemetry = !(string.IsNullOrWhiteSpace(smartStatus) || smartStatus.Equals("Unknown", StringComparison.OrdinalIgnoreCase)) ||
            drive.TemperatureCelsius is not null ||
            drive.WearPercent is not null ||
            drive.ReadErrorsUncorrected is not null ||
            drive.WriteErrorsUncorrected is not null ||
            drive.MediaErrors is not null ||
            drive.SmartPredictsFailure is not null ||
            drive.SmartAttributes.Count > 0 ||
            drive.NvmeCriticalWarning is not null ||
            drive.ReadLatencyMaxMs > 10_000 || drive.WriteLatencyMaxMs > 10_000 ||
            drive.SelfTest.State == SelfTestState.Failed;

        // This runs after hasTelemetry has been computed, but a failed self-test is already
        // included in that check, so it cannot be hidden by the Unknown reset below.
        if (drive.SelfTest.State == SelfTestState.Failed)
        {
            state = HealthState.Critical;
            score = Math.Min(score, 20);
            reasons.Add(TextCatalog.Get("device self-test reported a failure"));
        }

        // With no telemetry, Unknown and a score of 0 replace whatever the earlier rules set.
        if (!hasTelemetry)
        {
            state = HealthState.Unknown;
            score = 0;
            drive.HealthSummary = TextCatalog.Get("The device did not expose health telemetry. Capacity and identity data are still available.");
        }
        else if (reasons.Count == 0)
        {
            drive.HealthSummary = TextCatalog.Get("All reported reliability signals are within your configured limits.");
        }
        else
        {
            // The first reason's first letter is upper-cased, and the reasons are joined with ";
            // ". For "temperature is elevated at 60°C" and "estimated wear is 85%", the result is
            // "Temperature is elevated at 60°C; estimated wear is 85%."
            drive.HealthSummary = char.ToUpperInvariant(reasons[0][0]) + string.Join("; ", reasons).Substring(1) + ".";
        }

        drive.HealthState = state;
        // The score is clamped again in case the temperature deduction took it out of range.
        drive.HealthScore = Math.Clamp(score, 0, 100);
        drive.Metrics = BuildMetrics(drive, settings);
    }

    public IReadOnlyList<AppAlert> BuildAlerts(IEnumerable<DriveSnapshot> drives, AppSettings? settings = null)
    {
        // A null settings argument falls back to a default AppSettings, normalized like any other.
        settings ??= new AppSettings();
        settings.Normalize();
        var alerts = new List<AppAlert>();
        foreach (var drive in drives)
        {
            // Good and Unknown drives get no health alert. The alert Id includes the state, so a
            // change from Attention to Critical produces a new Id.
            if (drive.HealthState is HealthState.Attention or HealthState.Critical)
            {
                alerts.Add(new AppAlert
                {
                    Id = $"{drive.Id}:health:{drive.HealthState}",
                    DriveId = drive.Id,
                    DriveModel = drive.Model,
                    State = drive.HealthState,
                    Title = drive.HealthState == HealthState.Critical ? "Immediate attention recommended" : "Drive needs attention",
                    Message = drive.HealthSummary,
                    RecommendedAction = RecommendAction(drive, settings)
                });
            }

            // Low space is checked again here rather than read from the flag, so drives that were
            // never evaluated still get capacity alerts. Matching volumes are only ever set to
            // true here, never cleared.
            foreach (var volume in drive.Volumes.Where(volume => IsLowSpace(volume, settings.LowSpaceWarningPercent)))
            {
                volume.IsLowSpace = true;
                // A volume without a drive letter is named by its label in both the alert Id and
                // the title.
                var name = string.IsNullOrWhiteSpace(volume.DriveLetter) ? volume.Label : volume.DriveLetter;
                alerts.Add(new AppAlert
                {
                    Id = drive.Id + ":volume:" + name + ":space",
                    DriveId = drive.Id,
                    DriveModel = drive.Model,
                    State = HealthState.Attention,
                    Kind = "Capacity",
                    RecommendedAction = "Review large files and move or remove files you no longer need. Low free space is separate from hardware health.",
                    Metric = "FreeSpace",
                    Title = $"{name} is running low on space",
                    Message = $"{volume.DisplayName} has {volume.FreeSpaceDisplay}. Free space is below the configured {settings.LowSpaceWarningPercent}% warning threshold."
                });
            }
        }
        return alerts;
    }

    /// <summary>Returns a safe, actionable next step for a current warning without making diagnostic claims.</summary>
    public static string RecommendAction(DriveSnapshot drive, AppSettings settings)
    {
        var actions = new List<string>();
        // The failure-indicator branch takes priority, so the historical-error advice in the else
        // branch is added only when no failure indicator is present.
        if (drive.SmartPredictsFailure is true || drive.NvmeCriticalWarning is > 0 || drive.SmartAttributes.Any(a => a.IsFailing))
        {
            actions.Add(TextCatalog.Get("Preserve any files you need and replace this drive for normal use. Formatting does not establish that a failing drive is reliable."));
        }
        else if (drive.SmartAttributes.Any(a => a.Id is 5 or 197 or 198 && a.RawValue != 0))
        {
            actions.Add(TextCatalog.Get("Check your backup and investigate the reported errors before reusing the drive. Historical errors do not establish its current condition."));
        }
        // The checks below are independent, so several suggestions can be joined into one message
        // with spaces.
        if ((drive.MediaErrors ?? 0) > 0 || (drive.ReadErrorsUncorrected ?? 0) > 0 || (drive.WriteErrorsUncorrected ?? 0) > 0)
        {
            actions.Add(TextCatalog.Get("Verify your backup first, then review whether the error counters continue to increase."));
        }
        if (drive.TemperatureCelsius is { } temperature && temperature >= settings.WarningTemperatureCelsius)
        {
            actions.Add(TextCatalog.Get("Check airflow and cooling, reduce sustained disk activity, then monitor the temperature."));
        }
        if (drive.WearPercent is { } wearPercent && wearPercent >= settings.WarningWearPercent)
        {
            actions.Add(TextCatalog.Get("Plan a replacement and keep a current backup as the rated endurance is being consumed."));
        }
        // If no condition matches, a generic backup reminder is returned. This can happen, for
        // example, when the alert came only from latency or the reported status.
        return actions.Count == 0
            ? "Review the reported changes and verify your latest backup."
            : string.Join(" ", actions);
    }

    /// <summary>
    /// A volume counts as low only if its size is known and positive and its free bytes were
    /// reported. The threshold comparison is inclusive.
    /// </summary>
    private static bool IsLowSpace(VolumeSnapshot volume, int threshold) =>
        volume.SizeBytes is > 0 && volume.FreeBytes is not null && volume.FreePercent <= threshold;

    private static List<ReliabilityMetric> BuildMetrics(DriveSnapshot drive, AppSettings settings)
    {
        var metrics = new List<ReliabilityMetric>();
        // A null temperature compares as false against both thresholds, so it passes Good, but Add
        // turns any null value into Unknown.
        Add(metrics, "C2", "Temperature", drive.TemperatureCelsius, "°C",
            drive.TemperatureCelsius >= settings.CriticalTemperatureCelsius ? HealthState.Critical :
            drive.TemperatureCelsius >= settings.WarningTemperatureCelsius ? HealthState.Attention : HealthState.Good,
            "Current temperature reported by the device.");
        // The fixed 95% Critical cut-off matches the one in Evaluate, while the Attention cut-off
        // comes from the settings.
        Add(metrics, "E9", "Device wear", drive.WearPercent, "% used",
            drive.WearPercent >= 95 ? HealthState.Critical : drive.WearPercent >= settings.WarningWearPercent ? HealthState.Attention : HealthState.Good,
            "Estimated percentage of the device's rated endurance consumed.");
        Add(metrics, "09", "Power-on hours", drive.PowerOnHours, "hours", HealthState.Good, "Total time the device reports being powered on.");
        Add(metrics, "01", "Read errors", drive.ReadErrorsTotal, "total", HealthState.Good, "Read errors reported across the device lifetime or current counter window.");
        Add(metrics, "BB", "Uncorrected read errors", drive.ReadErrorsUncorrected, "total", drive.ReadErrorsUncorrected > 0 ? HealthState.Attention : HealthState.Good, "Read errors the device could not correct.");
        Add(metrics, "C8", "Write errors", drive.WriteErrorsTotal, "total", HealthState.Good, "Write errors reported across the device lifetime or current counter window.");
        Add(metrics, "BB", "Uncorrected write errors", drive.WriteErrorsUncorrected, "total", drive.WriteErrorsUncorrected > 0 ? HealthState.Attention : HealthState.Good, "Write errors the device could not correct.");
        Add(metrics, "NV", "NVMe media errors", drive.MediaErrors, "total", drive.MediaErrors > 0 ? HealthState.Attention : HealthState.Good, "Unrecovered data-integrity errors reported by the NVMe health log.");
        Add(metrics, "NV", "Unsafe shutdowns", drive.UnsafeShutdowns, "total", HealthState.Good, "Power losses or shutdowns without a completed NVMe shutdown notification.");
        Add(metrics, "—", "Maximum read latency", drive.ReadLatencyMaxMs, "ms", drive.ReadLatencyMaxMs > 10_000 ? HealthState.Attention : HealthState.Good, "Highest read latency observed by the Windows storage provider.");
        Add(metrics, "—", "Maximum write latency", drive.WriteLatencyMaxMs, "ms", drive.WriteLatencyMaxMs > 10_000 ? HealthState.Attention : HealthState.Good, "Highest write latency observed by the Windows storage provider.");
        Add(metrics, "04", "Start / stop cycles", drive.StartStopCycles, "cycles", HealthState.Good, "Number of spindle or device start-stop cycles.");
        Add(metrics, "C1", "Load / unload cycles", drive.LoadUnloadCycles, "cycles", HealthState.Good, "Number of head load-unload cycles reported by the device.");
        return metrics;
    }

    /// <summary>
    /// When the value is missing, the passed state is ignored: the metric shows "Not reported", a
    /// raw value of "—", and the state Unknown.
    /// </summary>
    private static void Add<T>(ICollection<ReliabilityMetric> metrics, string id, string name, T? value, string suffix, HealthState state, string description) where T : struct =>
        metrics.Add(new ReliabilityMetric
        {
            Id = id,
            Name = name,
            Value = value is null ? "Not reported" : TextCatalog.Format("{0:N0} {1}", value.Value, TextCatalog.Get(suffix)),
            RawValue = value is null ? "—" : $"{value.Value}",
            State = value is null ? HealthState.Unknown : state,
            Description = description
        });

    private static bool ContainsAny(string value, params string[] fragments) =>
        fragments.Any(fragment => value.Contains(fragment, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The ranks are Critical &gt; Attention &gt; Unknown &gt; Good, and any other state ranks with
    /// Good. On a tie the left argument is returned.
    /// </summary>
    private static HealthState Max(HealthState left, HealthState right)
    {
        static int Rank(HealthState state) => state switch
        {
            HealthState.Critical => 3,
            HealthState.Attention => 2,
            HealthState.Unknown => 1,
            _ => 0
        };
        return Rank(left) >= Rank(right) ? left : right;
    }
}
