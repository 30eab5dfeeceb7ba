/*
 * Turns the raw bytes from the POS connection into text. Each byte is either copied into a
 * 10240-byte output buffer or, when it and the byte before it form a code known to
 * PayloadValidator, treated as a command whose parameter bytes are consumed, logged and left out
 * of the text. The reader is created on first use and dropped after any exception, so the next
 * call reconnects. The collected bytes are decoded with the configured code page, with UTF-8 used
 * when that page is unavailable or decoding fails.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using PosTerminalPlugin.Settings;

internal class PosCommandReader : IDisposable
{
    private readonly PosTerminalLogger _logger;
    private readonly PosTcpConnection _connection;
    private readonly byte[] _buffer = new byte[10240];

    private int _bufferLength;
    private BufferedStreamReader _reader;
    private int _codePage;

    public PosCommandReader(PosTerminalChannelSettings settings, PosTerminalLogger logger)
    {
        _logger = logger;
        _connection = new PosTcpConnection(settings);
        _codePage = settings.CodePage;
    }

    public void Dispose()
    {
        _connection.Dispose();
    }

    public string ReadResponse(CancellationToken cancellationToken)
    {
        if (_reader == null)
        {
            _reader = new BufferedStreamReader(_connection.Connect());
        }

        // Each call starts a fresh chunk. The loop ends on cancellation, a full buffer, a short
        // read reported by Advance, an unfinished command or an exception.
        _bufferLength = 0;
        var previousByte = 0;
        var bufferFull = false;
        while (!cancellationToken.IsCancellationRequested && _bufferLength < _buffer.Length)
        {
            try
            {
                if (!_reader.Advance())
                {
                    break;
                }

                var currentByte = _reader.CurrentByte;
                // The last two bytes form a 16-bit key: for example, previous 0x12 and current
                // 0x34 give 0x1234.
                var command = (previousByte << 8) + currentByte;
                previousByte = currentByte;
                // Bytes matched here are left out of the output but still become previousByte for
                // the next key.
                if (PayloadValidator.BlockSizes.Contains(currentByte << 8))
                {
                    continue;
                }

                // Codes in AlternateBlockIds put a newline into the text before the byte is
                // processed further. If there is no room, the chunk ends and a newline is appended
                // to the decoded string instead.
                if (PayloadValidator.AlternateBlockIds.Contains(command) && !TryAppendNewLine())
                {
                    bufferFull = true;
                    break;
                }

                var hasValidator = PayloadValidator.TagValidators.ContainsKey(command);
                var hasTagLength = PayloadValidator.TagLengths.ContainsKey(command);
                if (!hasValidator && !hasTagLength)
                {
                    _buffer[_bufferLength] = currentByte;
                    _bufferLength++;
                    continue;
                }

                _reader.BeginCommand($"Got an ESC/POS command {command:X4}:");
                bool commandEnded;
                // When a key has both a fixed tag length and a validator, the tag length is used.
                if (hasTagLength)
                {
                    var tagLength = PayloadValidator.TagLengths[command];
                    commandEnded = PayloadValidator.SkipRepeated(_reader, tagLength);
                }
                else
                {
                    commandEnded = PayloadValidator.TagValidators[command].Invoke(_reader);
                }

                var endMessage = commandEnded ? "End of command" : "Unable to reach end of command";
                var commandLog = _reader.EndCommand(endMessage);
                _logger.LogReceiptDebug(commandLog);
                // If the end of the command was not reached, no more bytes are read in this call.
                if (!commandEnded)
                {
                    break;
                }
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Error while getting data from POS");
                // Dropping the reader forces a new connection on the next ReadResponse.
                _reader = null;
                break;
            }
        }

        var result = DecodeBuffer(_buffer, _bufferLength);
        if (bufferFull)
        {
            result += "\n";
        }

        return result;
    }

    private bool TryAppendNewLine()
    {
        var newLine = GetEncoding().GetBytes("\n");
        // The check also refuses a newline that would exactly fill the buffer.
        if (_bufferLength + newLine.Length >= _buffer.Length)
        {
            return false;
        }

        Array.Copy(newLine, 0, _buffer, _bufferLength, newLine.Length);
        _bufferLength += newLine.Length;
        return true;
    }

    private string DecodeBuffer(byte[] bytes, int count)
    {
        var encoding = GetEncoding();
        try
        {
            return encoding.GetString(bytes, 0, count);
        }
        catch (Exception ex)
        {
            PosTerminalLogger.LogInfoException(ex, $"Error while decoding, using encoding: {encoding.EncodingName}. UTF-8 will be used by default");
            // The code page is switched for later calls too, so they decode with UTF-8 directly.
            _codePage = Encoding.UTF8.CodePage;
            return Encoding.UTF8.GetString(bytes, 0, count);
        }
    }

    private Encoding GetEncoding()
    {
        try
        {
            return Encoding.GetEncoding(_codePage);
        }
        catch (Exception ex)
        {
            PosTerminalLogger.LogInfoException(ex, "Error while getting encoding. Make sure the server supports the selected encoding. " + $"CodePage: {_codePage}");
            // Replacing the code page here means later calls skip the failing lookup.
            _codePage = Encoding.UTF8.CodePage;
            return Encoding.UTF8;
        }
    }
}
