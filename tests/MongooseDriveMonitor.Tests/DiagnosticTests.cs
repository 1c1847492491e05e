using MongooseDriveMonitor.Core.Models;

namespace MongooseDriveMonitor.Tests;

[Collection(nameof(StandInCollection))]
public sealed class DiagnosticTests
{
    private static readonly DiagnosticDevice Disabled = new() { InstanceId = @"USBSTOR\DISK&VEN_NORTHWND&PROD_PORTABLE_2TB&REV_0100\NW2T0000123456&0", SerialNumber = "NW2T0000123456" };

    public DiagnosticTests() => StandIn.FreshMachine();

    private static (bool Enabled, int Policy) DisabledDiskState()
    {
        var machine = StandIn.Machine()!.Value;
        return (machine.GetProperty("disks")[3].GetProperty("enabled").GetBoolean(), machine.GetProperty("newDiskPolicy").GetInt32());
    }

    [Fact]
    public async Task DiagnoseActivatesTheDisabledDiskReadsItAndPutsItBack()
    {
        var (code, response) = await StandIn.RunAsync("diagnose-device", "--target", DiagnosticOperations.Encode(Disabled), "--allow-activation");

        Assert.Equal(0, code);
        var result = response!.Diagnostic!;
        Assert.True(result.IsComplete);
        Assert.Null(result.Recovery);
        Assert.Equal((3, "Northwind Portable 2TB USB Device"), (result.Device.DiskNumber, result.Device.Model));
        Assert.Equal([0x05, 0x09, 0xC2, 0xC5], result.Smart!.Attributes.Select(a => (int)a.Id));
        Assert.Equal(((byte?)5, 8UL), (result.Smart.Attributes[0].Threshold, result.Smart.Attributes[0].RawValue));
        Assert.Equal((false, 1), DisabledDiskState());
    }

    [Fact]
    public async Task WithoutPermissionOrAMatchNothingChanges()
    {
        var refused = (await StandIn.RunAsync("diagnose-device", "--target", DiagnosticOperations.Encode(Disabled))).Response!.Diagnostic!;
        var other = new DiagnosticDevice { InstanceId = @"USBSTOR\DISK&VEN_GONE\0&0", SerialNumber = Disabled.SerialNumber };
        var unmatched = (await StandIn.RunAsync("diagnose-device", "--target", DiagnosticOperations.Encode(other), "--allow-activation")).Response!.Diagnostic!;

        Assert.False(refused.IsComplete);
        Assert.Contains("Allow activation", refused.Summary);
        Assert.False(unmatched.IsComplete);
        Assert.StartsWith("The device could not be matched.", unmatched.Summary);
        Assert.Null(StandIn.Machine());
    }

    [Fact]
    public async Task ReadActiveReadsAnEnabledDiskAndLeavesADisabledOneAlone()
    {
        var enabled = new DiagnosticDevice { InstanceId = @"SCSI\DISK&VEN_CONTOSO&PROD_SATA_SSD_512\4&1A2B3C4D&0&000000" };

        var read = (await StandIn.RunAsync("read-diagnostic-active", "--target", DiagnosticOperations.Encode(enabled))).Response!.Diagnostic!;
        var skipped = (await StandIn.RunAsync("read-diagnostic-active", "--target", DiagnosticOperations.Encode(Disabled))).Response!.Diagnostic!;
        var replaced = new DiagnosticDevice { InstanceId = enabled.InstanceId, SerialNumber = "SOMEONE-ELSE" };
        var mismatch = (await StandIn.RunAsync("read-diagnostic-active", "--target", DiagnosticOperations.Encode(replaced))).Response!.Diagnostic!;

        Assert.True(read.IsComplete);
        Assert.Equal((0, "CT512A1B2C3D", 6), (read.Device.DiskNumber, read.Device.SerialNumber, read.Smart!.Attributes.Count));
        Assert.False(skipped.IsComplete);
        Assert.Null(skipped.Smart);
        Assert.StartsWith("The device could not be matched.", mismatch.Summary);
        Assert.Null(StandIn.Machine());
    }

    [Fact]
    public async Task RestorePutsBackASessionThatStoppedMidway()
    {
        var platform = new WindowsDiagnosticPlatform();
        var device = (await platform.ResolveAsync(Disabled))!;
        await platform.PrepareProtectionAsync();
        await platform.EnableAsync(device);
        Assert.Equal((true, 3), DisabledDiskState());

        var (code, response) = await StandIn.RunAsync("restore-diagnostic", "--recovery", DiagnosticOperations.Encode(device));

        Assert.Equal(0, code);
        Assert.Equal("The device was disabled again and the new-disk policy was restored.", response!.Diagnostic!.Summary);
        Assert.Equal((false, 1), DisabledDiskState());
    }
}
