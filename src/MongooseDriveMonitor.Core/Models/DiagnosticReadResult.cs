namespace MongooseDriveMonitor.Core.Models;

/// <summary>
/// Outcome of a guided diagnostic; Summary says in plain words what happened, read or not.
/// </summary>
public sealed class DiagnosticReadResult
{
    public DateTimeOffset CapturedAt { get; init; } = DateTimeOffset.Now;

    public DiagnosticDevice Device { get; init; } = new();

    /// <summary>
    /// True only when data was read from the device.
    /// </summary>
    public bool IsComplete { get; init; }

    public string Summary { get; init; } = "";

    public EnhancedSmartResult? Smart { get; init; }

    /// <summary>
    /// Set only while a session has changed the device: the value to pass to restore-diagnostic
    /// --recovery if the session does not finish.
    /// </summary>
    public string? Recovery { get; init; }
}
