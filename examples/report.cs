#:project ../src/MongooseDriveMonitor.Core/MongooseDriveMonitor.Core.csproj
#:property PublishAot=false
// Evaluates two drives and prints the text report (serials hidden) and each drive's next steps.
using MongooseDriveMonitor.Core.Models;
using MongooseDriveMonitor.Core.Services;

// Evaluate normalizes this same object in place, so every later call reads the clamped thresholds.
var settings = new AppSettings();
DriveSnapshot[] drives =
[
    new()
    {
        // Wear of 4% caps this drive's score at 96. At 38°C it is below the 45°C point where the
        // temperature penalty starts.
        DiskNumber = 0, Model = "Contoso NVMe 1TB", SerialNumber = "S5H9NX0N123456", BusType = "NVMe", MediaType = "SSD",
        SizeBytes = 1_000_204_886_016, ReportedHealth = "Healthy", TemperatureCelsius = 38, WearPercent = 4,
        PowerOnHours = 5_200, MediaErrors = 0,
        Volumes = [new() { DriveLetter = "C:", Label = "Games", FileSystem = "NTFS", SizeBytes = 999_000_000_000, FreeBytes = 612_000_000_000 }],
    },
    new()
    {
        DiskNumber = 1, Model = "Fabrikam HDD 4TB", SerialNumber = "WD-WCC7K4ABCDEF", BusType = "SATA", MediaType = "HDD",
        SizeBytes = 4_000_787_030_016, ReportedHealth = "Warning", TemperatureCelsius = 63, PowerOnHours = 31_000,
        SmartPredictsFailure = false,
        SmartAttributes = [new() { Id = 0x05, Name = "Reallocated sectors", Current = 98, Worst = 98, Threshold = 36, RawValue = 24 }],
        Volumes = [new() { DriveLetter = "D:", Label = "Archive", FileSystem = "NTFS", SizeBytes = 4_000_000_000_000, FreeBytes = 180_000_000_000 }],
    },
];

var evaluator = new HealthEvaluator();
// Evaluate must run first, because it fills in the state, summary and metrics that the report and
// recommendations print.
foreach (var drive in drives) evaluator.Evaluate(drive, settings);

Console.WriteLine(new ReportService().BuildTextReport(drives, DateTimeOffset.Now, "Example"));
var assessment = new DriveAssessmentService();
foreach (var drive in drives)
{
    Console.WriteLine($"{drive.DisplayIndex} — {drive.HealthLabel}");
    foreach (var action in assessment.Recommend(drive, settings))
        Console.WriteLine($"  [{action.State}] {action.Title}: {action.Detail}");
}
