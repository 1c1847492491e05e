using MongooseDriveMonitor.Core.Models;
using MongooseDriveMonitor.Core.Services;

namespace MongooseDriveMonitor.Tests;

/// <summary>TextCatalog's culture is global, so these tests run alone.</summary>
[CollectionDefinition(nameof(CultureCollection), DisableParallelization = true)]
public sealed class CultureCollection;

[Collection(nameof(CultureCollection))]
public sealed class FrenchCatalogTests
{
    [Fact]
    public void EvaluatedDriveReadsInFrenchAndBackInEnglish()
    {
        try
        {
            TextCatalog.SetCulture("fr-CA");
            var (label, summary, coverage, duration, action) = Read();

            Assert.Equal("Attention requise", label);
            Assert.Equal("La température est élevée à 63°C; Secteurs réalloués : 24.", summary);
            Assert.Equal("4/4 groupes de signaux disponibles", coverage);
            Assert.Equal("3,5 ans", duration);
            Assert.Equal("Vérifiez le refroidissement et la ventilation", action);

            TextCatalog.SetCulture("en-US");
            Assert.Equal(("Needs attention", "Temperature is elevated at 63°C; Reallocated sectors: 24.", "4/4 signal groups available", "3.5 years", "Check cooling and ventilation"), Read());
        }
        finally
        {
            TextCatalog.SetCulture("en-US");
        }
    }

    private static (string, string, string, string, string) Read()
    {
        var drive = Drives.Warm();
        drive.SmartPredictsFailure = false;
        drive.Volumes.Clear();
        new HealthEvaluator().Evaluate(drive, new AppSettings());
        return (drive.HealthLabel, drive.HealthSummary, new DriveAssessmentService().Coverage(drive).Summary,
            DurationFormatter.FormatHours(30_660), new DriveAssessmentService().Recommend(drive, new AppSettings())[0].Title);
    }
}
