using System;

namespace Gardalor.GUI
{
    /// <summary>A visualizer's stored parameter (the form older versions saved its show switches in): its value.</summary>
    [Serializable]
    public class ParameterWithChangeHandler<T>
    {
        private T _value;

        public ParameterWithChangeHandler(T value)
        {
            _value = value;
        }

        public T GetValue()
        {
            return _value;
        }
    }
}
