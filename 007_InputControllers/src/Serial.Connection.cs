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

    // Bytes of a partial frame kept at the start of the receive buffer from the last read.
    static int mBytesKept = 0;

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
        lock (mLock)
        {
            nSubscribedHandlersCount++;
            // Only the first start opens the port and attaches handlers; later starts just raise
            // the count.
            if (mPort.IsOpen)
                return;
            mPort.Open();
            mBytesKept = 0;

            // Handlers of port's events
            mPort.DataReceived += PortOnDataReceived;
            mPort.ErrorReceived += PortOnErrorReceived;
        }
    }

    public static void Stop()
    {
        lock (mLock)
        {
            nSubscribedHandlersCount--;
            if (nSubscribedHandlersCount != 0)
                return;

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
            // The buffer holds 100 frames; more pending bytes than that are left for a later read.
            var bytesToRead = Math.Min(mPort.BytesToRead, mBufferIn.Length - mBytesKept);
            if (bytesToRead == 0)
            {
                return;
            }
            var bytesInBuffer = mBytesKept + mPort.Read(mBufferIn, mBytesKept, bytesToRead);
            // A frame starts with the 0xFF sync byte, so a stray or dropped byte is skipped up to
            // the next one.
            for (mBigMessage.Offset = 0; bytesInBuffer - mBigMessage.Offset >= 7; )
            {
                if (mBufferIn[mBigMessage.Offset] != 0xFF)
                {
                    mBigMessage.Offset++;
                    continue;
                }
                var data = new SerialFrameEventArgs(mBigMessage);
                FrameReceived?.Invoke(sender, data);
                mBigMessage.Offset += 7;
            }
            // A partial frame is kept at the start of the buffer until more bytes complete it.
            mBytesKept = bytesInBuffer - mBigMessage.Offset;
            Buffer.BlockCopy(mBufferIn, mBigMessage.Offset, mBufferIn, 0, mBytesKept);
        }
        catch (Exception ex)
        {
            LoggerHolder.Logger.LogException(ex, "Error while reading data from COM port");
        }
    }
}
