public interface IInputListener
{
    /// <summary>One frame the device sent.</summary>
    event System.EventHandler<SerialFrameEventArgs> FrameReceived;

    /// <summary>
    /// The code parameter defaults to 0 when omitted.
    /// </summary>
    void Notify(string message, int code = 0);

    void StartListen();

    void StopListen();
}
