using System;

namespace Gardalor.Events.Dto
{
    /// <summary>A converter was given an event type it does not convert.</summary>
    public class UnsupportedEventException : Exception
    {
    }
}
