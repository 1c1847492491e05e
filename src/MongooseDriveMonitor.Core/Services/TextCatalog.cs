/*
 * Holds the process-wide UI culture and a French string table that is loaded once from an embedded
 * JSON resource. Get and Format look strings up by their English text. ResourceKey derives a
 * compact key from that text.
 */
using System.Linq;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace MongooseDriveMonitor.Core.Services;

/// <summary>Maps English source strings to Canadian French.</summary>
public static class TextCatalog
{
    public static CultureInfo Culture { get; private set; } = CultureInfo.GetCultureInfo("en-US");
    /// <summary>
    /// Loaded once, on the type's first use. If the resource is missing the table is empty, so
    /// every lookup returns the English text.
    /// </summary>
    public static IReadOnlyDictionary<string, string> French { get; } = Load();

    /// <summary>
    /// Any name other than "fr-CA" falls back to en-US; for example, "fr-FR" gives English.
    /// </summary>
    public static void SetCulture(string cultureName) =>
        Culture = CultureInfo.GetCultureInfo(cultureName == "fr-CA" ? "fr-CA" : "en-US");

    private static Dictionary<string, string> Load()
    {
        using var stream = typeof(TextCatalog).Assembly.GetManifestResourceStream("MongooseDriveMonitor.Core.Localization.fr-CA.json");
        return stream is null
            ? new Dictionary<string, string>()
            : JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? new();
    }

    /// <summary>Returns the active string. Missing keys intentionally fall back to English.</summary>
    public static string Get(string text) =>
        Culture.TwoLetterISOLanguageName == "fr" && French.TryGetValue(text, out var translated)
            ? translated
            : text;

    /// <summary>
    /// Formatting uses the active culture for numbers and dates, so a translated string must keep
    /// the same placeholders as its English text.
    /// </summary>
    public static string Format(string text, params object[] values) =>
        string.Format(Culture, Get(text), values);

    /// <summary>
    /// Keeps only ASCII letters and digits and caps them at 64, so "Health: {0}" becomes
    /// "Text.Health0". Texts that differ only in other characters, or after the first 64 kept ones,
    /// get the same key.
    /// </summary>
    public static string ResourceKey(string text) =>
        "Text." + new string(text.Where(c => char.IsAsciiLetterOrDigit(c)).Take(64).ToArray());
}
