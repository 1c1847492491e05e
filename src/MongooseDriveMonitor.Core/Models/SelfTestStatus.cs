/*
 * Reports a disk's self-test state with an optional percent remaining and a timestamp that
 * defaults to construction time.
 */
namespace MongooseDriveMonitor.Core.Models;

public sealed class SelfTestStatus
{
    public int DiskNumber { get; init; }

    public SelfTestState State { get; init; }

    public int? PercentRemaining { get; init; }

    public string Summary { get; init; } = "No self-test has been requested.";

    public DateTimeOffset UpdatedAt { get; init; } = DateTimeOffset.Now;
}
