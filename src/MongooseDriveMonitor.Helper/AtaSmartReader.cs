using System.Diagnostics;
using System.Text.Json;
using MongooseDriveMonitor.Core.Models;

/// <summary>
/// Reads the ATA SMART attribute table and the failure prediction that Windows exposes for one
/// disk; thresholds are joined later by SmartThresholdReader.
/// </summary>
internal static class AtaSmartReader
{
    /// <summary>
    /// Only these ids get a name; the four counters HealthEvaluator and the French catalog
    /// translate use exactly these names.
    /// </summary>
    private static readonly Dictionary<byte, string> Names = new()
    {
        [0x01] = "Raw read error rate",
        [0x05] = "Reallocated sectors",
        [0x09] = "Power-on hours",
        [0x0C] = "Power cycle count",
        [0xC2] = "Temperature",
        [0xC5] = "Current pending sectors",
        [0xC6] = "Offline uncorrectable sectors",
        [0xC7] = "UltraDMA CRC errors",
    };

    public static EnhancedSmartResult Read(int disk)
    {
        // Read the SMART data of the matching drive through a non-interactive, read-only WMI
        // query; the table travels as Base64 so both PowerShell editions write it alike.
        var script = $$"""
$ErrorActionPreference = 'SilentlyContinue'
[Console]::OutputEncoding = [Text.UTF8Encoding]::new($false)
function Norm($v) { if ($null -eq $v) { return '' }; return ([regex]::Replace(([string]$v).ToLowerInvariant(), '[^a-z0-9]', '')) }
function Match($class) { @(Get-CimInstance -Namespace root/wmi -ClassName $class | Where-Object { (Norm ([string]$_.InstanceName -replace '_[0-9]+$', '')) -eq $expected }) }
$disk = Get-CimInstance Win32_DiskDrive | Where-Object { $_.Index -eq {{disk}} } | Select-Object -First 1
if ($null -eq $disk) { '{}'; exit }
$expected = Norm $disk.PNPDeviceID
$data = @(Match 'MSStorageDriver_ATAPISmartData')
$status = @(Match 'MSStorageDriver_FailurePredictStatus')
$result = [ordered]@{}
if ($data.Count -eq 1) { $result.VendorSpecific = [Convert]::ToBase64String([byte[]]@($data[0].VendorSpecific)) }
if ($status.Count -eq 1) { $result.PredictFailure = [bool]$status[0].PredictFailure }
$result | ConvertTo-Json -Compress
""";
        using var process = new Process { StartInfo = WindowsDiagnosticPlatform.PowerShell(script) };
        SmartDataRow? row = null;
        try
        {
            process.Start();
            var outputTask = process.StandardOutput.ReadToEndAsync();
            process.StandardError.ReadToEndAsync();
            if (!process.WaitForExit(TimeSpan.FromSeconds(20)))
            {
                process.Kill(true);
            }
            else if (process.ExitCode == 0)
            {
                row = JsonSerializer.Deserialize<SmartDataRow>(outputTask.Result);
            }
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or System.ComponentModel.Win32Exception)
        {
        }

        var attributes = Parse(row?.VendorSpecific ?? []);
        return new EnhancedSmartResult
        {
            DiskNumber = disk,
            PredictsFailure = row?.PredictFailure,
            Attributes = attributes,
            Warning = attributes.Count == 0 ? "SMART attribute data is not available for this disk." : null
        };
    }

    /// <summary>
    /// The table holds 30 entries of 12 bytes from offset 2: id (0 marks an unused entry), two flag
    /// bytes, current, worst, then a 6-byte little-endian raw value.
    /// </summary>
    private static List<SmartAttributeSnapshot> Parse(byte[] data)
    {
        var attributes = new List<SmartAttributeSnapshot>();
        for (var offset = 2; offset < 2 + 30 * 12 && offset + 12 <= data.Length; offset += 12)
        {
            var id = data[offset];
            if (id == 0)
            {
                continue;
            }

            ulong raw = 0;
            for (var i = 5; i >= 0; i--)
            {
                raw = (raw << 8) | data[offset + 5 + i];
            }

            attributes.Add(new SmartAttributeSnapshot
            {
                Id = id,
                Name = Names.GetValueOrDefault(id) ?? new SmartAttributeSnapshot().Name,
                Current = data[offset + 3],
                Worst = data[offset + 4],
                RawValue = raw,
                IsPreFailure = (data[offset + 1] & 1) != 0,
                IsOnline = (data[offset + 1] & 2) != 0
            });
        }
        return attributes;
    }

    private sealed class SmartDataRow
    {
        public byte[]? VendorSpecific { get; init; }
        public bool? PredictFailure { get; init; }
    }
}
