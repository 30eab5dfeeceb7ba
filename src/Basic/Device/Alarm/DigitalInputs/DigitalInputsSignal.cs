namespace Basic.Device.Alarm.DigitalInputs
{
    /// <summary>
    /// Reports that the digital input with the given index changed to the given value.
    /// </summary>
    public delegate void DigitalInputsSignal(int index, int value);
}
