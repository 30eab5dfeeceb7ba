/*
 * Provides shared helpers: a static logging front that forwards to a log manager set from outside
 * and skips thread-abort and thread-interrupt exceptions anywhere in the inner-exception chain,
 * hex tracing of byte ranges, and a static holder that exposes one plugin host factory under
 * several accessor names. It also holds a two-value port record and a buffer that re-slices byte
 * pushes of any length into whole fixed-size blocks. LogManager and the factory are static state
 * assigned from outside. LogManager must be set before any logging call, and the factory accessors
 * return null until SetPluginHostFactory runs. FixedBlockBuffer needs BlockSize set before Push,
 * because its storage is allocated only by that setter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.Events;

public static class LogFacade
{
    /// <summary>
    /// Used by every logging method below, so it must be assigned before any of them is called.
    /// </summary>
    public static Gardalor.IMcLogMgr LogManager;

    /// <summary>
    /// Walks the InnerException chain recursively. It returns false as soon as any level is a
    /// thread abort or interrupt, and true once the innermost exception is reached without one, so
    /// an exception wrapping a ThreadAbortException is not logged.
    /// </summary>
    public static bool ShouldLogException(Exception exception)
    {
        if ((exception is System.Threading.ThreadAbortException) || (exception is System.Threading.ThreadInterruptedException))
        {
            return false;
        }
        if (exception.InnerException == null)
        {
            return true;
        }
        return ShouldLogException(exception.InnerException);
    }

    public static void LogInformation(string message)
    {
        LogManager.LogInfo(message);
    }

    public static void LogExceptionMessage(Exception exception, string message)
    {
        if (ShouldLogException(exception))
        {
            LogManager.LogException(exception, message);
        }
    }

    public static void LogExceptionMessage(Exception exception, string message, string details)
    {
        if (ShouldLogException(exception))
        {
            LogManager.LogException(exception, message + "    " + details);
        }
    }

    public static void LogErrorMessage(string message)
    {
        LogManager.LogError(message);
    }

    public static void LogErrorMessage(string message, string details)
    {
        LogManager.LogError(message + "   " + details);
    }

    public static void LogDebugMessage(string message)
    {
        LogManager.LogDebug(message);
    }

    public static void LogDebugMessage(string message, string details)
    {
        LogManager.LogDebug(message + "    " + details);
    }

    public static void LogDebugException(Exception exception, string message)
    {
        if (ShouldLogException(exception))
        {
            LogManager.LogDebugException(exception, message);
        }
    }

    public static void CreateLoggerFor(string loggerName, string fileName)
    {
        LogManager.CreateLogger(loggerName, fileName);
    }

    public static void CreateLoggerFor(string loggerName)
    {
        LogManager.CreateLogger(loggerName);
    }

    /// <summary>
    /// Получить логгер для записи
    /// </summary>
    /// <param name="loggerName"></param>
    /// <returns></returns>
    public static Gardalor.IMcLogger GetLoggerFor(string loggerName)
    {
        return LogManager.GetLogger(loggerName);
    }

    public static void TraceBytes(byte[] buffer, int offset = 0, int count = 0)
    {
        // A count of zero or less means everything from offset to the end of the buffer; for
        // example, a 10-byte buffer with offset 4 and count 0 traces 6 bytes.
        count = (((count) > (0) ? (count) : (buffer.Length - offset)));
        // BitConverter writes hex pairs joined by dashes, and replacing the dashes gives
        // space-separated output such as 0A 1B.
        Trace.WriteLine(BitConverter.ToString(buffer, offset, count).Replace("-", " "));
    }

    public static void TraceBytes(Basic.Data.ByteDataChunk chunk)
    {
        TraceBytes(chunk.Buffer, chunk.BeginOffset, chunk.Length);
    }

    public static void TraceBytes(Gardalor.IReferencedBytes bytes)
    {
        TraceBytes(bytes.Buffer, bytes.Offset, bytes.Length);
    }

    public static string CreateExternalPortsLogMessage(Dictionary<int, ExternalNetworkPortInfo> ports)
    {
        // Each port is formatted as its key, then its value, and appended in dictionary
        // enumeration order with no separator between entries.
        string logMessage = ports.Aggregate(string.Empty, (curLogMsg, port) => curLogMsg + string.Format("PortKey: {0} {1}", port.Key, port.Value));
        // Only an empty dictionary produces an empty string here, and it is reported as None.
        if (string.IsNullOrEmpty(logMessage))
        {
            logMessage = "None";
        }
        return logMessage;
    }
}

public static class PluginHostHolder
{
    private static Gardalor.IPluginHostFactory _factory;

    public static Gardalor.IPluginHostFactory Factory
    {
        private set
        {
            _factory = value;
        }
        get
        {
            return _factory;
        }
    }

    /// <summary>
    /// The only way to assign the factory, since the Factory setter is private; Factory, Host,
    /// GetMemoryFactory and GetDefaultProvider all read this same field.
    /// </summary>
    public static void SetPluginHostFactory(Gardalor.IPluginHostFactory factory)
    {
        Factory = factory;
    }

    /// <summary>The factory under the name the buffer users read it by.</summary>
    public static Gardalor.IPluginHostFactory Host
    {
        get { return _factory; }
    }

    /// <summary>The factory under the names the 006 frame assemblers read it by (MemoryManagerFactory).</summary>
    public static Gardalor.IPluginHostFactory GetMemoryFactory()
    {
        return _factory;
    }

    public static Gardalor.IPluginHostFactory GetDefaultProvider()
    {
        return _factory;
    }
}

[Obsolete("Устарело от 30.09.2014. Следует использовать DigitalPort из сборки MacroscopSDK")]
public class LegacyDigitalPort
{
    public int SecondValue;
    public int FirstValue;

    public LegacyDigitalPort(int firstValue, int secondValue)
    {
        SecondValue = secondValue;
        FirstValue = firstValue;
    }
}

/// <summary>
/// Buffer that collects incoming bytes into whole blocks of a fixed size
/// </summary>
[Obsolete("Давно устарело, оставлено для соместимости")]
public class FixedBlockBuffer
{
    private int _blockSize;
    /// <summary>
    /// Holds the bytes of the current incomplete block, and _filled counts how many of them are
    /// valid; after each Push that emits blocks, _filled is less than one block.
    /// </summary>
    private byte[] _buffer;
    private int _filled;

    public FixedBlockBuffer()
    {
        _buffer = null;
        _filled = 0;
    }

    public FixedBlockBuffer(int blockSize)
    {
        _buffer = null;
        _filled = 0;
        BlockSize = blockSize;
    }

    /// <summary>
    /// Add buffer array to buffered stream
    /// </summary>
    /// <param name="buffer">byte[] buffer</param>
    /// <returns>byte[] Returns the completed blocks if at least one block is full, else return null</returns>
    public byte[] Push(byte[] buffer)
    {
        return Push(buffer, 0, buffer.Length);
    }

    /// <summary>Push under the name the 006 stream providers call it by (G711Decoder.Decode).</summary>
    public byte[] Decode(byte[] buffer)
    {
        return Push(buffer);
    }

    public byte[] Decode(byte[] buffer, int offset, int count)
    {
        return Push(buffer, offset, count);
    }

    /// <summary>
    /// Add buffer array to buffered stream
    /// </summary>
    /// <param name="buffer">byte[] buffer</param>
    /// <param name="offset">int stream offset</param>
    /// <param name="count">int bytes count</param>
    /// <returns>byte[] Returns the completed blocks if at least one block is full, else return null</returns>
    public byte[] Push(byte[] buffer, int offset, int count)
    {
        // Number of whole blocks available from the carried bytes plus the new ones; for example,
        // block size 4 with 3 carried and 6 pushed gives 9 / 4 = 2 blocks.
        int blockCount = (_filled + count) / _blockSize;

        // Not enough for a block: the new bytes fit into the carry storage because _filled + count
        // is less than the block size.
        if (blockCount == 0)
        {
            Buffer.BlockCopy(buffer, offset, _buffer, _filled, count);

            _filled += count;

            return null;
        }

        int resultLength = blockCount * _blockSize;

        byte[] result = new byte[resultLength];

        if (_filled != 0)
        {
            Buffer.BlockCopy(_buffer, 0, result, 0, _filled);
        }

        // Completes the result from the input after the carried bytes; in the example that is 8 -
        // 3 = 5 input bytes.
        Buffer.BlockCopy(buffer, offset, result, _filled, resultLength - _filled);

        // Leftover input after the emitted blocks, always less than one block: 6 - 8 + 3 = 1 in
        // the example, read from offset + 5 and kept as the new carry.
        int remainder = count - resultLength + _filled;

        Buffer.BlockCopy(buffer, offset + resultLength - _filled, _buffer, 0, remainder);

        _filled = remainder;

        return result;
    }

    /// <summary>
    /// Clear current stream
    /// </summary>
    public void Reset()
    {
        // Discards only the carried bytes; the storage and the block size stay as they are.
        _filled = 0;
    }

    /// <summary>
    /// Buffered stream size
    /// </summary>
    public int BlockSize
    {
        get
        {
            return _blockSize;
        }
        set
        {
            // Setting the same size leaves the carry untouched and allocates nothing.
            if (_blockSize == value)
            {
                return;
            }

            _blockSize = value;

            byte[] buffer = new byte[_blockSize];

            if (_buffer != null)
            {
                // When shrinking, carried bytes beyond the new size are dropped, so 6 carried
                // bytes and a new size of 4 keep the first 4; when growing, all carried bytes are
                // kept.
                System.Array.Copy(_buffer, buffer, Math.Min(_blockSize, _filled));
                _filled = Math.Min(_blockSize, _filled);
            }

            _buffer = buffer;
        }
    }
}
