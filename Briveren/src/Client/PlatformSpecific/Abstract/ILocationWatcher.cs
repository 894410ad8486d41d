/*
 * Abstracts platform location tracking. Callers start or stop watching, read the last known
 * position, or await a single position, with cancellation and an optional timeout.
 */
using System.Threading;
using System.Threading.Tasks;
using Briveren.Data.Tracking;

namespace Briveren.Client.PlatformSpecific.Abstract
{
    public interface ILocationWatcher
    {
        Position LastKnownPosition { get; }
        void Start();
        void Stop();
        Task<Position> GetPosition(CancellationTokenSource cancellationTokenSource, int timeOut = 0);
    }
}
