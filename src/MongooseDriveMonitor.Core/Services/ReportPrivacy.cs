using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using MongooseDriveMonitor.Core.Models;

namespace MongooseDriveMonitor.Core.Services;

/// <summary>
/// Hides device identifiers and volume labels from exported reports unless the user asks for them.
/// </summary>
public static class ReportPrivacy
{
    public const string Hidden = "[hidden]";

    /// <summary>
    /// Longer values are replaced first, so a serial that contains another identifier is hidden
    /// whole. Blank values and the models' placeholders are not identifiers.
    /// </summary>
    public static string RedactText(string text, IEnumerable<string> identifiers)
    {
        foreach (var identifier in identifiers
            .Where(value => !string.IsNullOrWhiteSpace(value) && value is not ("Not reported" or "Unknown"))
            .Distinct(StringComparer.Ordinal)
            .OrderByDescending(value => value.Length))
        {
            text = text.Replace(identifier, Hidden, StringComparison.Ordinal);
        }
        return text;
    }

    public static string Serialize(object value, bool includeIdentifiers)
    {
        var resolver = new DefaultJsonTypeInfoResolver();
        if (!includeIdentifiers) resolver.Modifiers.Add(HideIdentifiers);
        return JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = true, TypeInfoResolver = resolver });
    }

    private static void HideIdentifiers(JsonTypeInfo type)
    {
        foreach (var property in type.Properties)
        {
            if (type.Type == typeof(DriveSnapshot) && property.Name is "Id" or "SerialNumber" or "PhysicalLocation"
                || type.Type == typeof(VolumeSnapshot) && property.Name == "Label")
            {
                property.Get = _ => Hidden;
            }
            // The display name repeats the label, so it is redacted as well.
            else if (type.Type == typeof(VolumeSnapshot) && property.Name == "DisplayName")
            {
                property.Get = volume => RedactText(((VolumeSnapshot)volume).DisplayName, [((VolumeSnapshot)volume).Label]);
            }
        }
    }
}
