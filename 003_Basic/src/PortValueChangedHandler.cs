/// <summary>
/// Delegate with an int port index and an int value.
/// </summary>
public delegate void PortValueChangedHandler(int portIndex, int value);
