using System;
using System.IO.Ports;

internal static class SharedSerialPort
{
    public const int DefaultBaudRate = 2400;

    static readonly object mLock = new object();

    static readonly SerialPort mPort = new SerialPort();

    /// <summary>
    /// Counts callers of Start minus callers of Stop; the port closes only when it returns to zero.
    /// </summary>
    static volatile int nSubscribedHandlersCount = 0;

    // Data receive buffer of port
    static readonly Byte[] mBufferIn = new Byte[7 * 100];

    // This segment covers one message of the receive buffer. It's moved over the buffer when new data is read from port.
    static readonly SerialBufferSegment mBigMessage = new SerialBufferSegment(mBufferIn, 0, 7);

    /// <summary>
    /// Raised once per 7-byte frame; the segment passed points into the shared buffer and is
    /// overwritten by the next read.
    /// </summary>
    public static event EventHandler<SerialFrameEventArgs> FrameReceived;

    public static void Configure(String portName, int baudRate = DefaultBaudRate)
    {
        lock (mLock)
        {
            // Settings cannot change while the port is open, so later calls are ignored.
            if (mPort.IsOpen)
                return;

            // Connection in 8-N-1 mode. It's non-adjustable for port
            mPort.PortName = portName;
            mPort.BaudRate = baudRate;
        }
    }

    public static void Start()
    {
        nSubscribedHandlersCount++;
        lock (mLock)
        {
            // Only the first start opens the port and attaches handlers; later starts just raise
            // the count.
            if (mPort.IsOpen)
                return;
            mPort.Open();

            // Handlers of port's events
            mPort.DataReceived += PortOnDataReceived;
            mPort.ErrorReceived += PortOnErrorReceived;
        }
    }

    public static void Stop()
    {
        nSubscribedHandlersCount--;
        if (nSubscribedHandlersCount != 0)
            return;

        lock (mLock)
        {
            mPort.DataReceived -= PortOnDataReceived;
            mPort.ErrorReceived -= PortOnErrorReceived;
            mPort.Close();
        }

    }

    private static void PortOnErrorReceived(object sender, SerialErrorReceivedEventArgs e)
    {
        LoggerHolder.Logger.LogError($"COM port error received: {e.EventType}");
    }

    /// <summary>
    /// Event for port data recieve
    /// </summary>
    private static void PortOnDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
        try
        {
            var bytesToRead = mPort.BytesToRead;
            // Reads only whole frames; a partial frame stays in the driver buffer until more bytes
            // make the count a multiple of 7.
            if (bytesToRead % 7 != 0)
            {
                return;
            }
            // The buffer holds 100 frames; more pending bytes than that cannot be read into it.
            mPort.Read(mBufferIn, 0, bytesToRead);
            for (mBigMessage.Offset = 0; mBigMessage.Offset < bytesToRead; mBigMessage.Offset += 7)
            {
                var data = new SerialFrameEventArgs(mBigMessage);
                FrameReceived?.Invoke(sender, data);
            }
        }
        catch (Exception ex)
        {
            LoggerHolder.Logger.LogException(ex, "Error while reading data from COM port");
        }
    }
}
