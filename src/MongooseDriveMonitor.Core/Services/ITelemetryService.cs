/*
 * Contract for collecting a telemetry result asynchronously; the cancellation token defaults to
 * none.
 */
using System.Threading;
using System.Threading.Tasks;
using MongooseDriveMonitor.Core.Models;

namespace MongooseDriveMonitor.Core.Services;

public interface ITelemetryService
{
    Task<TelemetryResult> CollectAsync(CancellationToken cancellationToken = default);
}
