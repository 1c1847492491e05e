/*
 * Keeps AppSettings as indented JSON in settings.json, under a root folder that defaults to a
 * folder in local application data. Loading falls back to default settings when the file is
 * missing, or sets LoadWarning when it cannot be read or parsed. Saving normalizes the settings
 * and then writes them through AtomicFile.
 */
using System.IO;
using System.Text.Json;
using MongooseDriveMonitor.Core.Models;

namespace MongooseDriveMonitor.Core.Services;

public sealed class SettingsService
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    private readonly string _filePath;
    /// <summary>
    /// This gives back the root folder that the constructor combined with the file name.
    /// </summary>
    public string RootPath => Path.GetDirectoryName(_filePath)!;
    public string? LoadWarning { get; private set; }

    public SettingsService(string? rootPath = null)
    {
        var root = rootPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MongooseDriveMonitor");
        _filePath = Path.Combine(root, "settings.json");
    }

    public async Task<AppSettings> LoadAsync(CancellationToken cancellationToken = default)
    {
        // Cleared on every call, so a warning from an earlier failed load does not outlive a later
        // load that succeeds.
        LoadWarning = null;
        try
        {
            // A missing file counts as a first run, so it returns defaults without setting a
            // warning.
            if (!File.Exists(_filePath)) return new AppSettings();
            await using var stream = File.OpenRead(_filePath);
            // A file holding the JSON literal null deserializes to null and becomes default
            // settings.
            var settings = await JsonSerializer.DeserializeAsync<AppSettings>(stream, JsonOptions, cancellationToken).ConfigureAwait(false) ?? new AppSettings();
            settings.Normalize();
            return settings;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            // Only these three exception types are caught; others, including cancellation, reach
            // the caller.
            LoadWarning = "Saved preferences could not be read. Default preferences are active; your history has been kept.";
            return new AppSettings();
        }
    }

    public async Task SaveAsync(AppSettings settings, CancellationToken cancellationToken = default)
    {
        // Normalize changes the caller's own object before it is written.
        settings.Normalize();
        await AtomicFile.WriteJsonAsync(_filePath, settings, JsonOptions, cancellationToken).ConfigureAwait(false);
    }
}
