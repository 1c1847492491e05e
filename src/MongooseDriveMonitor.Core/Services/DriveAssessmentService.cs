/*
 * Turns one DriveSnapshot into two results: a diagnostic coverage split and a list of recommended
 * actions sorted by priority. Coverage sorts a set of named health signals by whether the snapshot
 * carries them. Recommend checks failure flags, error counters, the history trend, temperature,
 * wear and low-space volumes against AppSettings thresholds. It calls Coverage itself, so gaps in
 * coverage become an action too. Each action is added through a local helper that passes its texts
 * through TextCatalog.Get. The list is returned with the highest priority first.
 */
using System.Collections.Generic;
using MongooseDriveMonitor.Core.Models;

namespace MongooseDriveMonitor.Core.Services
{
    public sealed class DriveAssessmentService
    {
        /// <summary>
        /// Builds name/presence pairs, then returns the names that are present as the first array
        /// and the missing ones as the second.
        /// </summary>
        public DiagnosticCoverage Coverage(DriveSnapshot drive)
        {
            var signals = new List<(string Name, bool Present)>();

            // Health counts as reported unless it equals one of the listed placeholder values.
            signals.Add(("Windows health", drive.ReportedHealth is not ("Unknown" or "Not reported" or "")));
            signals.Add(("Temperature", drive.TemperatureCelsius.HasValue));
            // Any NVMe-style uncorrected counter with a value, or any SMART attribute with ID 5,
            // 197 or 198, counts as having error counters.
            signals.Add(("Error counters", drive.MediaErrors.HasValue || drive.ReadErrorsUncorrected.HasValue || drive.WriteErrorsUncorrected.HasValue || drive.SmartAttributes.Any(a => a.Id is 5 or 197 or 198)));
            signals.Add(("Hardware failure flags", drive.SmartPredictsFailure.HasValue || drive.NvmeCriticalWarning.HasValue));
            // Wear is only expected for SSD media or the NVMe bus, so other drives are not marked
            // as missing it.
            if (drive.MediaType.Contains("SSD", StringComparison.OrdinalIgnoreCase) || drive.BusType == "NVMe")
            {
                signals.Add(("SSD wear", drive.WearPercent.HasValue));
            }

            return new DiagnosticCoverage(
                signals.Where(s => s.Present).Select(s => s.Name).ToArray(),
                signals.Where(s => !s.Present).Select(s => s.Name).ToArray());
        }

        public IReadOnlyList<RecommendedAction> Recommend(DriveSnapshot drive, AppSettings settings)
        {
            var actions = new List<RecommendedAction>();

            // Nullable checks such as == true and is > 0 evaluate false when the value is absent,
            // so missing data never raises the critical flag.
            bool critical = drive.SmartPredictsFailure == true
                || (drive.NvmeCriticalWarning is > 0)
                || drive.SmartAttributes.Any(a => a.IsFailing || ((a.Id is 197 or 198) && a.RawValue > 0))
                || drive.SelfTest.State == SelfTestState.Failed;

            bool uncorrectedErrors = drive.MediaErrors is > 0 || drive.ReadErrorsUncorrected is > 0 || drive.WriteErrorsUncorrected is > 0;
            if (critical || uncorrectedErrors)
            {
                // Uncorrected errors alone give an Attention backup action; any critical signal
                // raises it to Critical.
                Add("backup", 100, critical ? HealthState.Critical : HealthState.Attention,
                    "Verify your backup now",
                    "Failure signals or uncorrected errors were observed. Copy important files to another device and verify that the backup opens before further diagnostics.");
            }

            // Sorting by timestamp makes the first and last entries the oldest and newest; only
            // these two are compared, so a rise that later falls back is not seen.
            var history = drive.History.OrderBy(p => p.Timestamp).ToArray();
            if (history.Length >= 2
                && (Increased(history[0].MediaErrors, history[^1].MediaErrors)
                    || Increased(history[0].ReadErrors, history[^1].ReadErrors)
                    || Increased(history[0].WriteErrors, history[^1].WriteErrors)))
            {
                Add("trend", 90, HealthState.Attention,
                    "Investigate increasing error counters",
                    "Errors have increased within the retained history. Verify your backup, connections and the device diagnostic before considering replacement.");
            }

            // A missing temperature compares false and adds nothing. For example, with warning 55
            // and critical 70, a reading of 60 gives Attention and 72 gives Critical.
            if (drive.TemperatureCelsius >= settings.WarningTemperatureCelsius)
            {
                Add("cooling", 80, drive.TemperatureCelsius >= settings.CriticalTemperatureCelsius ? HealthState.Critical : HealthState.Attention,
                    "Check cooling and ventilation",
                    "Temperature exceeds your configured limit. Check airflow and workload, then monitor whether it returns below the warning threshold.");
            }

            // A missing wear value compares false, so drives without wear data never get this
            // action.
            if (drive.WearPercent >= settings.WarningWearPercent)
            {
                Add("wear", 70, HealthState.Attention,
                    "Plan for SSD replacement",
                    "Reported wear exceeds your warning threshold. Verify your backup and follow the wear trend; the estimate is not a failure date.");
            }

            if (drive.Volumes.Any(v => v.IsLowSpace))
            {
                Add("space", 50, HealthState.Attention,
                    "Free some storage space",
                    "A volume is below your free-space threshold. Move or remove files you no longer need and recheck available space.");
            }

            DiagnosticCoverage coverage = Coverage(drive);
            if (coverage.IsLimited)
            {
                Add("coverage", 30, HealthState.Unknown,
                    "Complete the available diagnosis",
                    "Some health signals are unavailable. Review diagnostic coverage and use the guided diagnostic or a supported direct connection when more information is needed.");
            }

            // Fallback for a drive whose own state is Critical or Attention but whose actions so
            // far all have priority below 50, for example only the coverage action. Priority 85
            // places it between trend and cooling.
            if (drive.HealthState is HealthState.Critical or HealthState.Attention && actions.All(a => a.Priority < 50))
            {
                Add("review", 85, drive.HealthState,
                    "Review the reported health warning",
                    "Review the reliability counters and Windows health status, and verify your backup before running a device diagnostic.");
            }

            // Added only when nothing else was, so "monitor" never appears beside another action.
            if (actions.Count == 0)
            {
                Add("monitor", 10, HealthState.Good,
                    "Keep monitoring and verify your backup",
                    "No warning was observed in available signals. Keep a separate tested backup and watch for changes over time.");
            }

            // Sorts by priority, highest first. The priorities used above are all distinct, so no
            // ties arise.
            return actions.OrderByDescending(a => a.Priority).ToArray();

            // Local helper that captures actions and drive, so every action carries the drive's Id
            // and Model.
            void Add(string code, int priority, HealthState state, string title, string detail)
            {
                actions.Add(new RecommendedAction(drive.Id, drive.Model, code, priority, state,
                    TextCatalog.Get(title), TextCatalog.Get(detail)));
            }
        }

        /// <summary>
        /// Returns false when the oldest value is missing; a missing newest value counts as 0. For
        /// example, 3 then 5 is true, null then 5 is false, and 3 then null is false.
        /// </summary>
        private static bool Increased(ulong? first, ulong? last) => first.HasValue && last.GetValueOrDefault() > first.GetValueOrDefault();
    }
}
