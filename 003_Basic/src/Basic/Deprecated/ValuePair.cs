namespace Basic.Deprecated
{
    /// <summary>
    /// A pair of integers that can be changed in place: for an alarm input, its index (FirstValue)
    /// and its last known state (SecondValue).
    /// </summary>
    public class ValuePair
    {
        public ValuePair(int firstValue, int secondValue)
        {
            FirstValue = firstValue;
            SecondValue = secondValue;
        }

        public int FirstValue { get; set; }

        public int SecondValue { get; set; }
    }
}
