/*
 * Holds the data records for update checks: the manifest of an offered update and the outcome
 * reported to callers.
 */
using System.Text.Json.Serialization;

namespace MongooseDriveMonitor.Core.Services;

public sealed record UpdateManifest(
    string Version,
    string DownloadUrl,
    string Sha256)
{
    [JsonIgnore]
    public Uri? DownloadUri { get; init; }
}

public sealed record UpdateCheckResult(
    bool IsUpdateAvailable,
    UpdateManifest? Manifest,
    string Message);
