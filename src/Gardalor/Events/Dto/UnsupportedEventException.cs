using System;

namespace Gardalor.Events.Dto
{
    /// <summary>A converter was handed an event of a type it does not convert to a transfer object.</summary>
    [Serializable]
    public class UnsupportedEventException : Exception
    {
        public UnsupportedEventException()
            : base("The event type is not supported by this converter")
        {
        }
    }
}
