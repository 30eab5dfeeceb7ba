/*
 * Walks a network stream one byte at a time through a 1024-byte buffer, and reads from the stream
 * again only when the buffer is empty or the last read filled it completely. Between BeginCommand
 * and EndCommand it records the consumed bytes as Base64 in a log. Before each refill it writes
 * the partial segment to the log, so a command that spans several reads is captured whole.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

internal class BufferedStreamReader
{
    private readonly NetworkStream _stream;
    private readonly byte[] _buffer = new byte[1024];
    private readonly StringBuilder _commandLog = new StringBuilder();

    private int _bytesRead;
    private int _position;
    private int _commandStart;
    private bool _commandActive;

    public BufferedStreamReader(NetworkStream stream)
    {
        _stream = stream;
    }

    public byte CurrentByte
    {
        get
        {
            // Past the end of the valid data the property yields 0 rather than throwing.
            if (_position >= _bytesRead)
            {
                return 0;
            }

            return _buffer[_position];
        }
    }

    public void BeginCommand(string message)
    {
        if (_commandActive)
        {
            _commandLog.Clear();
        }

        _commandActive = true;
        // The caller is positioned on the command's last identifying byte, so the logged span
        // starts at the next byte.
        _commandStart = _position + 1;
        _commandLog.AppendLine(message);
    }

    public string EndCommand(string message)
    {
        if (!_commandActive)
        {
            return string.Empty;
        }

        _commandActive = false;
        var length = _position + 1 - _commandStart;
        var commandBytes = ToBase64(_buffer, _commandStart, length);
        _commandLog.AppendLine(commandBytes);
        _commandLog.AppendLine(message);
        var result = _commandLog.ToString();
        _commandLog.Clear();
        return result;
    }

    public bool TryReadByte(out byte value)
    {
        if (Advance())
        {
            value = CurrentByte;
            return true;
        }

        value = 0;
        return false;
    }

    public bool Advance()
    {
        if (_bytesRead != 0 && _position + 1 < _bytesRead)
        {
            _position++;
            return true;
        }

        // A read that filled the whole buffer may have more data behind it, so the buffer is
        // refilled. A short read is treated as the end of the available data: _bytesRead is reset
        // and false is returned, and the next call reads from the stream again.
        if (_bytesRead == 0 || _bytesRead == _buffer.Length)
        {
            FillBuffer();
            return _bytesRead != 0;
        }

        _bytesRead = 0;
        return false;
    }

    private void FillBuffer()
    {
        if (!_stream.CanRead)
        {
            throw new IOException("Can't read data from POS");
        }

        if (_commandActive)
        {
            var commandBytes = ToBase64(_buffer, _commandStart, _position + 1 - _commandStart);
            _commandLog.Append(commandBytes);
            // New data lands at index 0, so the rest of the command is counted from there.
            _commandStart = 0;
        }

        _bytesRead = _stream.Read(_buffer, 0, _buffer.Length);
        _position = 0;
    }

    private static string ToBase64(byte[] bytes, int offset, int length)
    {
        return Convert.ToBase64String(bytes, offset, length);
    }
}
