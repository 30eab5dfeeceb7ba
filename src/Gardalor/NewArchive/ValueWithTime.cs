/*
 * A mutable pair of a value and the time attached to it.
 */
namespace Gardalor.NewArchive
{
    internal class ValueWithTime<T>
    {
        public T Value;

        public System.DateTime Time;

        public ValueWithTime(T value, System.DateTime time)
        {
            Value = value;
            Time = time;
        }
    }
}
