/*
 * Declares asynchronous steps for a diagnostic session on one device: resolving, enabling, holding
 * offline, reading and disabling it, plus preparing and restoring protection.
 */
using MongooseDriveMonitor.Core.Models;

namespace MongooseDriveMonitor.Core.Services;

public interface IDiagnosticSessionPlatform
{
    Task<DiagnosticDevice?> ResolveAsync(DiagnosticDevice expected);
    Task PrepareProtectionAsync();
    Task EnableAsync(DiagnosticDevice device);
    Task<bool> HoldOfflineAsync(DiagnosticDevice device);
    Task<DiagnosticReadResult> ReadAsync(DiagnosticDevice device);
    Task DisableAsync(DiagnosticDevice device);
    Task RestoreProtectionAsync();
}
