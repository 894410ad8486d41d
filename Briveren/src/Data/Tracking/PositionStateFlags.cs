using System;

namespace Briveren.Data.Tracking
{
    /// <summary>
    /// Quality flags of a recorded position.
    /// </summary>
    [Flags]
    public enum PositionStateFlags
    {
        None = 0,
        ProbablyFake = 0x01
    }
}
