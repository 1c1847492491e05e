/*
 * Record pairing the signal groups a reading could and could not supply, and deriving localized
 * counts, lists and an explanation whose wording depends on whether any group is missing.
 */
using MongooseDriveMonitor.Core.Services;

namespace MongooseDriveMonitor.Core.Models;

public sealed record DiagnosticCoverage(
    IReadOnlyList<string> Available,
    IReadOnlyList<string> Missing)
{
    public int AvailableCount => Available.Count;

    public int TotalCount => Available.Count + Missing.Count;

    public bool IsLimited => Missing.Count > 0;

    public string Summary => TextCatalog.Format("{0}/{1} signal groups available", AvailableCount, TotalCount);

    public string AvailableDisplay => string.Join(" · ", Available.Select(TextCatalog.Get));

    /// <summary>
    /// An empty missing list shows the translated "None" instead of an empty string.
    /// </summary>
    public string MissingDisplay => Missing.Count == 0
        ? TextCatalog.Get("None")
        : string.Join(" · ", Missing.Select(TextCatalog.Get));

    /// <summary>
    /// Any missing group selects the cautionary text rather than the scope statement.
    /// </summary>
    public string Explanation => TextCatalog.Get(IsLimited
        ? "No observed error does not guarantee a healthy drive: some signals are unavailable. USB adapters and controllers may hide counters."
        : "Available signals are within the scope of this reading. They cannot predict every failure.");
}
