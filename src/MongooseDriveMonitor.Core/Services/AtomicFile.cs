using System.Text.Json;

namespace MongooseDriveMonitor.Core.Services;

/// <summary>
/// Writes beside the target and then moves over it, so an interrupted save never leaves a
/// half-written file.
/// </summary>
public static class AtomicFile
{
    public static async Task WriteJsonAsync<T>(string path, T value, JsonSerializerOptions options, CancellationToken cancellationToken = default)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            await using (var stream = File.Create(temporary))
            {
                await JsonSerializer.SerializeAsync(stream, value, options, cancellationToken).ConfigureAwait(false);
            }
            File.Move(temporary, path, overwrite: true);
        }
        finally
        {
            // Left over only when the write or the move failed.
            File.Delete(temporary);
        }
    }
}
