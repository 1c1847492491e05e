/*
 * Immutable record of one drive event; Title and Detail pass through TextCatalog only when
 * displayed.
 */
using MongooseDriveMonitor.Core.Services;

namespace MongooseDriveMonitor.Core.Models;

public sealed record TimelineEvent(
    string Id,
    string DriveId,
    DateTimeOffset Timestamp,
    string Kind,
    string Title,
    string Detail,
    HealthState State)
{
    public string TitleDisplay => TextCatalog.Get(Title);

    public string DetailDisplay => TextCatalog.Get(Detail);

    /// <summary>
    /// Converted to local time and shown with the culture's general short pattern "g".
    /// </summary>
    public string TimestampDisplay => Timestamp.ToLocalTime().ToString("g", TextCatalog.Culture);
}
