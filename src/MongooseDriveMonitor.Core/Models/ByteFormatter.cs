/*
 * Turns a byte count into decimal units, dividing by 1000 until the value drops below 1000 or PB
 * is reached.
 */
namespace MongooseDriveMonitor.Core.Models;

public static class ByteFormatter
{
    private static readonly string[] Suffixes = ["B", "KB", "MB", "GB", "TB", "PB"];

    public static string Format(ulong bytes)
    {
        double value = bytes;
        var index = 0;
        while (value >= 1000d && index < Suffixes.Length - 1)
        {
            value /= 1000d;
            index++;
        }

        // Plain bytes print whole; larger units keep two decimals, so 1234567 gives "1.23 MB".
        return index == 0
            ? $"{value:0} {Suffixes[index]}"
            : $"{value:0.##} {Suffixes[index]}";
    }
}
