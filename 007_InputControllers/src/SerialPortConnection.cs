using System;

/// <summary>
/// Provides methods for using serial interface (RS-485). <see cref="PortOnDataReceived"/>
/// </summary>
internal class SerialPortConnection : IInputListener
{
    /// <summary>
    /// Event that occurs when port recieve data from other device.
    /// </summary>
    public event EventHandler<SerialFrameEventArgs> FrameReceived;

    /// <summary>
    /// Configures the serial port
    /// </summary>
    /// <param name="portName">Name of COM-port</param>
    /// <param name="baudRate">Speed of exchange. There are 2400, 4800 and 9600.</param>
    public void Configure(string portName, int baudRate = SharedSerialPort.DefaultBaudRate)
    {
        SharedSerialPort.Configure(portName, baudRate);
    }

    /// <summary>
    /// Start listen for the specified port
    /// </summary>
    public void Start()
    {
        // Subscribing before starting ensures no frame from the newly opened port is missed.
        SharedSerialPort.FrameReceived += PortOnDataReceived;
        SharedSerialPort.Start();
    }

    /// <summary>
    /// Port closes
    /// </summary>
    public void Stop()
    {
        // Unsubscribes first, then releases this listener's share of the port, which closes only
        // when no starts remain.
        SharedSerialPort.FrameReceived -= PortOnDataReceived;
        SharedSerialPort.Stop();
    }

    private void PortOnDataReceived(object sender, SerialFrameEventArgs e)
    {
        FrameReceived?.Invoke(sender, e);
    }

    void IInputListener.Notify(string portName, int baudRate) => Configure(portName, baudRate);

    void IInputListener.StartListen() => Start();

    void IInputListener.StopListen() => Stop();
}
