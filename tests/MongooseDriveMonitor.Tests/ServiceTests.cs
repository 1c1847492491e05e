/*
 * Checks filtering and sorting in DriveCatalogService, wear and write projections in
 * EnduranceForecastService, fleet counts and history trends in StorageInsightsService, and
 * SettingsService's saving, normalizing and recovery from a broken file. Each test builds small
 * snapshots or history points by hand, so every expected number can be traced back to its inputs.
 * The settings test writes into its own temporary folder.
 */
using MongooseDriveMonitor.Core.Models;
using MongooseDriveMonitor.Core.Services;

namespace MongooseDriveMonitor.Tests;

public sealed class ServiceTests
{
    private static readonly DateTimeOffset Start = new(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);

    [Fact]
    public void CatalogFiltersBySearchAndHealthThenSorts()
    {
        var catalog = new DriveCatalogService();
        var good = new DriveSnapshot { DiskNumber = 2, Model = "Beta", HealthState = HealthState.Good, TemperatureCelsius = 30, Volumes = [new() { Label = "Photos" }] };
        var critical = new DriveSnapshot { DiskNumber = 1, Model = "Alpha", HealthState = HealthState.Critical, TemperatureCelsius = 50 };
        var unnumbered = new DriveSnapshot { Model = "Gamma", HealthState = HealthState.Attention };
        DriveSnapshot[] drives = [good, critical, unnumbered];

        // Search is trimmed and matched without regard to case, including against volume labels.
        // An unknown sort option falls back to disk order, with the unnumbered drive last.
        Assert.Equal([good], catalog.FilterAndSort(drives, " photos ", "All drives", "Disk"));
        Assert.Equal([critical], catalog.FilterAndSort(drives, null, "Critical", "Disk"));
        Assert.Equal([critical, good, unnumbered], catalog.FilterAndSort(drives, "", "All drives", "Unknown option"));
        // The health sort puts Critical first, then Attention, then Good. The temperature sort
        // goes hottest first, with the drive that has no reading last.
        Assert.Equal([critical, unnumbered, good], catalog.FilterAndSort(drives, null, "All drives", "Health"));
        Assert.Equal([critical, good, unnumbered], catalog.FilterAndSort(drives, null, "All drives", "Temperature"));
    }

    [Fact]
    public void ForecastProjectsWearFromTheTrendAndAveragesWrites()
    {
        // Wear climbs 40, 41, 42, 43 in ten-day steps, and host writes grow by 1,000,000 bytes per
        // step.
        var points = Enumerable.Range(0, 4).Select(i => new HistoryPoint
        {
            Timestamp = Start.AddDays(10 * i), WearPercent = 40 + i, HostWritesBytes = 1_000_000UL * (ulong)i,
        }).ToList();

        var forecast = new EnduranceForecastService().Calculate(points);

        Assert.True(forecast.IsAvailable);
        // One point per 10 days is 36.525 points per year, and a perfect line gives confidence 1.
        // From 43% at day 30, the remaining 57 points at 0.1 per day take 570 days. Writes of
        // 3,000,000 bytes over 30 days average 100,000 per day.
        Assert.Equal(36.525, forecast.WearPerYear, 3);
        Assert.Equal(1, forecast.Confidence, 6);
        Assert.Equal(Start.AddDays(30 + 570), forecast.EstimatedExhaustionDate);
        Assert.Equal(100_000UL, forecast.AverageHostWritesPerDay);
    }

    [Fact]
    public void ForecastNeedsEnoughRisingHistory()
    {
        var service = new EnduranceForecastService();
        // Three samples over two days are too short a span. Flat wear yields a stable-wear
        // summary. A write counter that falls from 900 to 100 averages to 0 per day.
        List<HistoryPoint> shortSpan = [new() { Timestamp = Start, WearPercent = 1 }, new() { Timestamp = Start.AddDays(1), WearPercent = 2 }, new() { Timestamp = Start.AddDays(2), WearPercent = 3 }];
        List<HistoryPoint> stable = [new() { Timestamp = Start, WearPercent = 5 }, new() { Timestamp = Start.AddDays(10), WearPercent = 5 }, new() { Timestamp = Start.AddDays(20), WearPercent = 5 }];
        List<HistoryPoint> reset = [new() { Timestamp = Start, HostWritesBytes = 900 }, new() { Timestamp = Start.AddDays(2), HostWritesBytes = 100 }];

        Assert.False(service.Calculate(shortSpan).IsAvailable);
        Assert.StartsWith("Wear is stable", service.Calculate(stable).Summary);
        Assert.Equal(0UL, service.Calculate(reset).AverageHostWritesPerDay);
    }

    [Fact]
    public void FleetSummaryCountsStatesAndHistoryShowsTheTrend()
    {
        var insights = new StorageInsightsService();
        DriveSnapshot[] drives =
        [
            new() { Model = "A", HealthState = HealthState.Good, TemperatureCelsius = 41 },
            new() { Model = "B", HealthState = HealthState.Critical, TemperatureCelsius = 55 },
            new() { Model = "C", HealthState = HealthState.Unknown },
        ];
        HistoryPoint[] history =
        [
            new() { Timestamp = Start.AddHours(2), TemperatureCelsius = 41, HealthScore = 90 },
            new() { Timestamp = Start, TemperatureCelsius = 38, HealthScore = 95 },
            new() { Timestamp = Start.AddHours(1), HealthScore = 93 },
        ];

        var summary = insights.Summarize(drives);
        var trend = insights.AnalyzeHistory(history);

        // States are counted from HealthState, so Unknown gets its own count. The hottest drive is
        // B at 55°C.
        Assert.Equal((3, 1, 0, 1, 1, "55°C · B"), (summary.TotalCount, summary.HealthyCount, summary.AttentionCount, summary.CriticalCount, summary.UnknownCount, summary.HottestDriveDisplay));
        // Samples are ordered by time before comparing. Temperature runs from 38°C at the start to
        // 41°C two hours later (+3), skipping the middle sample that has none. The score runs from
        // 95 to 90 (-5).
        Assert.Equal(("Rising +3°C", 3, -5), (trend.TemperatureTrendDisplay, trend.TemperatureChangeCelsius, trend.HealthScoreChange));
        Assert.Equal("Across 3 samples, temperature is rising +3°c and the health score changed -5 points.", trend.Summary);
        // A single sample gives no trend.
        Assert.Equal("Not enough data", insights.AnalyzeHistory(history.Take(1)).TemperatureTrendDisplay);
    }

    [Fact]
    public async Task SettingsAreSavedNormalizedAndACorruptFileGivesDefaults()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var service = new SettingsService(root);

        // A critical temperature of 50, below the warning of 65, is raised to 66 on load, and a
        // 150% low-space setting is capped at 100.
        await service.SaveAsync(new AppSettings { WarningTemperatureCelsius = 65, CriticalTemperatureCelsius = 50, LowSpaceWarningPercent = 150 });
        var loaded = await service.LoadAsync();

        Assert.Equal((65, 66, 100), (loaded.WarningTemperatureCelsius, loaded.CriticalTemperatureCelsius, loaded.LowSpaceWarningPercent));
        // Saving leaves only settings.json in the folder, with no temporary or backup file beside
        // it.
        Assert.Equal(["settings.json"], Directory.GetFiles(root).Select(Path.GetFileName));
        Assert.Null(service.LoadWarning);

        // Unparseable JSON loads the defaults 60 and 70 and sets LoadWarning instead of throwing.
        await File.WriteAllTextAsync(Path.Combine(root, "settings.json"), "{ not json");
        var fallback = await service.LoadAsync();

        Assert.Equal((60, 70), (fallback.WarningTemperatureCelsius, fallback.CriticalTemperatureCelsius));
        Assert.NotNull(service.LoadWarning);
    }
}
