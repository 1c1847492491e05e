using MongooseDriveMonitor.Core.Models;

namespace MongooseDriveMonitor.Tests;

[Collection(nameof(StandInCollection))]
public sealed class HelperTests
{
    public HelperTests() => StandIn.FreshMachine();

    [Fact]
    public async Task ReadSmartParsesTheTableJoinsThresholdsAndReportsThePrediction()
    {
        var (code, response) = await StandIn.RunAsync("read-smart", "--disk", "1");

        Assert.Equal(0, code);
        var smart = response!.Smart!;
        Assert.Equal((1, true, null), (smart.DiskNumber, smart.PredictsFailure, smart.Warning));
        Assert.Equal([0x05, 0x09, 0xC5, 0xC6, 0xE9], smart.Attributes.Select(a => (int)a.Id));
        var reallocated = smart.Attributes[0];
        // For reallocated sectors, current 5 is below threshold 36, so the attribute is failing.
        // The raw count 3912 is kept as an unsigned value.
        Assert.Equal(("Reallocated sectors", 5, 5, (byte?)36, 3912UL), (reallocated.Name, reallocated.Current, reallocated.Worst, reallocated.Threshold, reallocated.RawValue));
        Assert.True(reallocated.IsFailing && reallocated.IsPreFailure && reallocated.IsOnline);
        // Attribute 0xC6 carries neither the pre-failure nor the online flag. An id without a
        // known name falls back to Vendor attribute.
        Assert.Equal(("Offline uncorrectable sectors", false, false), (smart.Attributes[3].Name, smart.Attributes[3].IsPreFailure, smart.Attributes[3].IsOnline));
        Assert.Equal("Vendor attribute", smart.Attributes[4].Name);

        // Disk 2 is NVMe, so it has no attribute table and comes back with a warning rather than
        // an error code.
        var nvme = (await StandIn.RunAsync("read-smart", "--disk", "2")).Response!.Smart!;
        Assert.Empty(nvme.Attributes);
        Assert.Equal("SMART attribute data is not available for this disk.", nvme.Warning);
    }

    /// <summary>
    /// Starting a test reports Starting, and the next poll shows Running. An abort polls as Aborted
    /// instead. Disk 7 has no device, so it is Unsupported and never runs.
    /// </summary>
    [Theory]
    [InlineData(0, "short", SelfTestState.Starting, SelfTestState.Running)]
    [InlineData(2, "extended", SelfTestState.Starting, SelfTestState.Running)]
    [InlineData(0, "abort", SelfTestState.Starting, SelfTestState.Aborted)]
    [InlineData(7, "short", SelfTestState.Unsupported, SelfTestState.NotRun)]
    public async Task SelfTestStartsThenReportsItsState(int disk, string kind, SelfTestState started, SelfTestState status)
    {
        var start = (await StandIn.RunAsync("self-test", "--disk", $"{disk}", "--kind", kind)).Response!.SelfTest!;
        var poll = (await StandIn.RunAsync("self-test-status", "--disk", $"{disk}")).Response!.SelfTest!;

        Assert.Equal((disk, started), (start.DiskNumber, start.State));
        Assert.Equal(status, poll.State);
        // While a short test runs on disk 0, the reported remaining percentage lies between 10 and
        // 90.
        if (disk == 0 && kind == "short") Assert.InRange(poll.PercentRemaining!.Value, 10, 90);
        if (disk == 7) Assert.Contains("No such device", start.Summary);
    }

    /// <summary>
    /// When nothing is running, the status reads the last result: disk 0 passed, disk 1 failed on a
    /// read, and NVMe disk 2 reports that no test is running.
    /// </summary>
    [Theory]
    [InlineData(0, SelfTestState.Completed, "completed without error")]
    [InlineData(1, SelfTestState.Failed, "completed: read failure")]
    [InlineData(2, SelfTestState.Completed, "No NVMe self-test is currently running.")]
    public async Task SelfTestStatusReadsTheLastResult(int disk, SelfTestState state, string summary)
    {
        var status = (await StandIn.RunAsync("self-test-status", "--disk", $"{disk}")).Response!.SelfTest!;

        Assert.Equal((state, summary), (status.State, status.Summary));
    }

    [Fact]
    public async Task WithoutSmartctlSelfTestsAreUnsupported()
    {
        // The tool is moved aside rather than deleted so the finally block can restore it and
        // later tests still find it.
        var tool = Path.Combine(AppContext.BaseDirectory, "Tools", "smartctl.exe");
        File.Move(tool, tool + ".away");
        try
        {
            var status = (await StandIn.RunAsync("self-test", "--disk", "0", "--kind", "short")).Response!.SelfTest!;

            Assert.Equal(SelfTestState.Unsupported, status.State);
            Assert.StartsWith("SMART self-tests require smartctl.", status.Summary);
        }
        finally
        {
            File.Move(tool + ".away", tool);
        }
    }

    [Fact]
    public async Task ArgumentsAreCheckedBeforeAnythingRuns()
    {
        // Calling HelperProgram directly leaves the malformed nonce as the only one. A nonce
        // containing path characters gets exit code 2, as do an out-of-range disk and a missing
        // disk, and no response file is read back for them.
        Assert.Equal(2, await HelperProgram.RunAsync(["read-smart", "--disk", "0", "--nonce", "../not-hex"]));
        Assert.Equal((2, null), await StandIn.RunAsync("read-smart", "--disk", "4096"));
        Assert.Equal((2, null), await StandIn.RunAsync("self-test-status"));

        // An unknown operation still writes a response, with code 3. A diagnostic without a target
        // gets code 4.
        var (code, response) = await StandIn.RunAsync("format", "--disk", "0");
        Assert.Equal((3, "Unknown helper operation."), (code, response!.Error));

        (code, response) = await StandIn.RunAsync("diagnose-device");
        Assert.Equal(4, code);
        Assert.Equal("A diagnostic target is required.", response!.Error);
        Assert.Null(StandIn.Machine());
    }
}
