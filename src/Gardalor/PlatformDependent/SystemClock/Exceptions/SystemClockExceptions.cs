using System;

namespace Gardalor.PlatformDependent.SystemClock.Exceptions
{
    /// <summary>The system clock could not be set (SystemClockController.SetSystemTime).</summary>
    public class SetSystemTimeException : Exception
    {
    }

    /// <summary>The system clock could not be synchronised with another computer (SystemClockController.SynchronizeTime).</summary>
    public class SynchronizeSystemTimeException : Exception
    {
        public SynchronizeSystemTimeException(string message)
            : base(message)
        {
        }

        public SynchronizeSystemTimeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
