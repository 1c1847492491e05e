/*
 * Four health levels; VolumeSnapshot falls back to Unknown for unrecognised health text.
 */
namespace MongooseDriveMonitor.Core.Models;

public enum HealthState
{
    Good,
    Attention,
    Critical,
    Unknown
}
