using System;

namespace Basic.Utils.Events
{
    /// <summary>
    /// Event data that is one value (a tour that started, a position, the regions that changed).
    /// </summary>
    public class EventArg<T> : EventArgs
    {
        public EventArg(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
