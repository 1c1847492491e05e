/*
 * Names the kinds of drive self-test and the states a test run can be in.
 */
namespace MongooseDriveMonitor.Core.Models;

public enum SelfTestKind
{
    Short,
    Extended
}

public enum SelfTestState
{
    NotRun,
    Starting,
    Running,
    Completed,
    Failed,
    Aborted,
    Unsupported
}
