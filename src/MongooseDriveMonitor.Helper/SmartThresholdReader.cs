/*
 * Adds per-attribute threshold values from WMI to an ATA SMART reading of one disk. ReadAsync
 * takes the attributes from AtaSmartReader and, only when there are some, runs a PowerShell query
 * through ReadThresholdsAsync. If that yields thresholds, it returns a copy with each Threshold
 * filled in; otherwise it returns the first result unchanged.
 */
using System.Diagnostics;
using System.Text.Json;
using MongooseDriveMonitor.Core.Models;
using MongooseDriveMonitor.Core.Services;

internal static class SmartThresholdReader
{
    public static async Task<EnhancedSmartResult> ReadAsync(int disk)
    {
        var result = AtaSmartReader.Read(disk);
        if (result.Attributes.Count == 0)
        {
            return result;
        }

        var thresholds = await ReadThresholdsAsync(disk);
        if (thresholds.Count == 0)
        {
            return result;
        }

        // An attribute whose id has no threshold row gets 0, the byte default, and Provider gets a
        // suffix that marks the merge.
        return new EnhancedSmartResult
        {
            DiskNumber = result.DiskNumber,
            PredictsFailure = result.PredictsFailure,
            Provider = result.Provider + " + WMI thresholds",
            CapturedAt = result.CapturedAt,
            Warning = result.Warning,
            Attributes = result.Attributes.Select(attribute => new SmartAttributeSnapshot
            {
                Id = attribute.Id,
                Name = attribute.Name,
                Current = attribute.Current,
                Worst = attribute.Worst,
                Threshold = thresholds.GetValueOrDefault(attribute.Id),
                RawValue = attribute.RawValue,
                IsPreFailure = attribute.IsPreFailure,
                IsOnline = attribute.IsOnline
            }).ToList()
        };
    }

    /// <summary>
    /// The $$ raw string makes only {{disk}} an interpolation, so PowerShell's single braces stay
    /// literal. The script takes the Win32_DiskDrive whose Index equals disk and strips the
    /// trailing _digits from each instance name. It reduces both names to lowercase letters and
    /// digits and needs exactly one match. It then reads VendorSpecific as up to 30 entries of 12
    /// bytes from offset 2, keeping ids 1 to 254. For example, entry 1 has o=14, so its id is byte
    /// 14 and its threshold byte 15.
    /// </summary>
    private static async Task<Dictionary<byte, byte>> ReadThresholdsAsync(int disk)
    {
        // Read the SMART thresholds of the matching drive through a
        // non-interactive, read-only WMI query.
        var script = $$"""
$ErrorActionPreference = 'SilentlyContinue'
[Console]::OutputEncoding = [Text.UTF8Encoding]::new($false)
function Norm($v) { if ($null -eq $v) { return '' }; return ([regex]::Replace(([string]$v).ToLowerInvariant(), '[^a-z0-9]', '')) }
$disk = Get-CimInstance Win32_DiskDrive | Where-Object { $_.Index -eq {{disk}} } | Select-Object -First 1
$instances = @(Get-CimInstance -Namespace root/wmi -ClassName MSStorageDriver_FailurePredictThresholds)
if ($null -eq $disk -or $instances.Count -eq 0) { @() | ConvertTo-Json -Compress; exit }
$expected = Norm $disk.PNPDeviceID
$matching = @($instances | Where-Object { (Norm ([string]$_.InstanceName -replace '_[0-9]+$', '')) -eq $expected })
if ($matching.Count -ne 1) { @() | ConvertTo-Json -Compress; exit }
$data = @($matching[0].VendorSpecific)
$values = @()
for ($i=0; $i -lt 30; $i++) { $o=2+$i*12; if ($o+1 -ge $data.Count) { break }; $id=[int]$data[$o]; if ($id -gt 0 -and $id -lt 255) { $values += [ordered]@{ Id=$id; Value=[int]$data[$o+1] } } }
@($values) | ConvertTo-Json -Compress
""";
        using var process = new Process { StartInfo = WindowsDiagnosticPlatform.PowerShell(script) };
        try
        {
            if (!process.Start())
            {
                return [];
            }

            // Standard output is read while the process runs, so a large reply cannot fill the
            // pipe and stall the wait.
            var outputTask = process.StandardOutput.ReadToEndAsync();
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            // On a timeout the cancellation is caught below and the process tree is killed.
            await process.WaitForExitAsync(timeout.Token);
            // A non-zero exit, like a start failure or a parse error, means no thresholds, so
            // ReadAsync returns its reading unchanged.
            if (process.ExitCode != 0)
            {
                return [];
            }

            // Output that is not a JSON array of Id/Value rows throws JsonException, which is
            // handled below.
            var rows = JsonSerializer.Deserialize<List<ThresholdRow>>(await outputTask) ?? [];
            // A repeated id keeps its first row. Ids fit a byte because the script keeps only 1 to
            // 254.
            return rows.GroupBy(row => row.Id).ToDictionary(group => (byte)group.Key, group => (byte)group.First().Value);
        }
        catch (OperationCanceledException)
        {
            // A kill failure is ignored because empty thresholds are returned anyway.
            try { process.Kill(true); } catch { }
            return [];
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            return [];
        }
    }

    /// <summary>
    /// Property names match the Id and Value keys the script emits, as default JsonSerializer
    /// options compare them case-sensitively.
    /// </summary>
    private sealed class ThresholdRow
    {
        public int Id { get; init; }
        public int Value { get; init; }
    }
}
