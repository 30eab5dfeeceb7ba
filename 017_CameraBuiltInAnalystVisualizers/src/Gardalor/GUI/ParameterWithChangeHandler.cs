using System;

namespace Gardalor.GUI
{
    /// <summary>A visualizer's saved parameter of the older form (the visualizers' parameters read its value on load).</summary>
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
