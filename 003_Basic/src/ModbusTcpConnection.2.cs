/*
 * Implements a Modbus TCP client over an injected TCP client: it reads coils and discrete inputs
 * and writes a single coil. Each public operation packs its 4 parameter bytes big-endian and goes
 * through SendReceive. Under a lock, SendReceive frames the request with an MBAP header, writes
 * it, reads one full response and returns the bytes from the unit identifier onward. Error
 * replies, whose function code has the high bit set, become a ClientException with a message
 * chosen by the exception code. Connect must succeed before any operation, and Dispose releases
 * the TCP client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

using Gardalor;

using Basic.Exceptions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.NetworkPorts;


public class ModbusTcpConnection : IDisposable
{
    /// <summary>
    /// Used both when a read returns zero bytes and when the stream throws ObjectDisposedException.
    /// </summary>
    private const string ConnectionClosedMessage = "Соединение было закрыто.";

    private const byte UnitIdentifier = 0;
    /// <summary>
    /// The value sent in the MBAP length field: it covers the unit identifier, the function code
    /// and the four parameter bytes that every caller passes.
    /// </summary>
    private const ushort RequestDataLength = 6;
    /// <summary>
    /// Size of the receive buffer: the 6-byte header plus any value the 16-bit length field can
    /// hold.
    /// </summary>
    private const int MaxResponseLength = 65542;
    private const int DataLengthByteIndex = 5;
    private const int ResponseHeaderLength = 6;
    private static readonly byte[] ProtocolIdentifier = new byte[] { 0, 0 };
    private static readonly byte[] CoilOffValue = new byte[] { 0, 0 };
    /// <summary>
    /// Coil write values as sent on the wire: FF 00 switches a coil on and 00 00 switches it off.
    /// </summary>
    private static readonly byte[] CoilOnValue = new byte[] { 255, 0 };

    private readonly IBytesMemoryManager _bytesMemoryManager;
    private readonly ITcpClient _tcpClient;
    private readonly string _address;
    private readonly int _port;
    /// <summary>
    /// Sent as the transaction identifier of the next request. In an unchecked context it wraps
    /// from 65535 to 0.
    /// </summary>
    private ushort _transactionId;
    /// <summary>
    /// Held for a whole request and its response, so concurrent callers cannot interleave frames on
    /// the shared stream.
    /// </summary>
    private readonly object _syncRoot = new object();

    public ModbusTcpConnection(
        ConnectionParameters connectionParameters,
        ITcpClientFactory tcpClientFactory, 
        IBytesMemoryManager bytesMemoryManager)
    {
        _tcpClient = tcpClientFactory.CreateTcpClient(connectionParameters);
        _bytesMemoryManager = bytesMemoryManager;
        _address = connectionParameters.Address;
        // The port comes from the connection's external port mapping for the Modbus descriptor, so
        // it may differ from 502.
        _port = NetworkAddressHelper.GetExternalNetworkPort(
            connectionParameters,
            ModbusPorts.ModbusPortDescriptor);
    }

    public void Connect()
    {
        try
        {
            _tcpClient.Connect(
                _address, 
                _port);
        }
        catch (Exception exception)
        {
            // Thread aborts, stack overflow and out-of-memory are rethrown unchanged. Every other
            // failure is wrapped in ConnectionException, with the original kept as the inner
            // exception.
            if (exception is System.Threading.ThreadAbortException ||
                exception is StackOverflowException ||
                exception is OutOfMemoryException)
            {
                throw;
            }

            throw new ConnectionException("Не удалось подключиться к modbus серверу.", exception);
        }
    }

    public List<DigitalPort> ReadDiscreteInputs(ushort address, ushort count)
    {
        // Function code 2 reads discrete inputs.
        return RetrieveDigitalPortInfo(2, address, count);
    }

    public List<DigitalPort> ReadCoils(ushort address, ushort count)
    {
        // Function code 1 reads coils.
        return RetrieveDigitalPortInfo(1, address, count);
    }

    /// <summary>
    /// Builds the parameters as the big-endian start address followed by the count. For example,
    /// address 16 and count 8 give 00 10 00 08. The reply is then parsed into count ports.
    /// </summary>
    private List<DigitalPort> RetrieveDigitalPortInfo(byte command, ushort address, ushort count)
    {
        using (var addressBytes = ReferencedBytesFactory.Instance.ToBigEndian(address, _bytesMemoryManager))
        {
            using (var countBytes = ReferencedBytesFactory.Instance.ToBigEndian(count, _bytesMemoryManager))
            {
                using (var bytesForQuery = _bytesMemoryManager.CreateReferencedBytes(4))
                {
                    ByteArrayCopier.Copy(bytesForQuery, addressBytes, 0);
                    ByteArrayCopier.Copy(bytesForQuery, countBytes, addressBytes.Length, 0, countBytes.Length);
                    using (var response = SendReceive(command, bytesForQuery))
                    {
                        return ParseDigitalPorts(response, count);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Expects response bytes that start at the unit identifier, so index 2 is the byte count and
    /// the data begins at index 3. Bits are taken least significant first. Port indices start at 0,
    /// not at the requested address.
    /// </summary>
    internal static List<DigitalPort> ParseDigitalPorts(IReferencedBytes response, int digitalPortsCount)
    {
        var dataBytes = response[2];
        var digitalPorts = new List<DigitalPort>(digitalPortsCount);

        var digitalPortIndex = 0;
        for (var dataByteIndex = 1; dataByteIndex <= dataBytes; dataByteIndex++)
        {
            var offset = 2 + dataByteIndex;
            var dataByte = response[offset];

            // Stops after digitalPortsCount ports even if the last byte has spare bits. For
            // example, count 10 with data bytes 0x05 and 0x02 sets ports 0 and 2 from the first
            // byte and port 9 from the second.
            for (var bitIndex = 0; bitIndex < 8 && digitalPortIndex < digitalPortsCount; digitalPortIndex++, bitIndex++)
            {
                int bitState = (dataByte >> bitIndex) & 1;
                var digitalPort = new DigitalPort(digitalPortIndex, bitState);
                digitalPorts.Add(digitalPort);
            }
        }

        return digitalPorts;
    }

    public void WriteCoil(ushort address, bool state)
    {
        using (var addressBytes = ReferencedBytesFactory.Instance.ToBigEndian(address, _bytesMemoryManager))
        {
            using (var query = _bytesMemoryManager.CreateReferencedBytes(4))
            {
                ByteArrayCopier.Copy(query, addressBytes, 0);
                byte[] valueBytes = state ? CoilOnValue : CoilOffValue;
                ByteArrayCopier.Copy(query, valueBytes, addressBytes.Length);
                // Function code 5 writes a single coil. The echoed reply is disposed at once, but
                // SendReceive still throws on an error reply.
                using (SendReceive(5, query))
                {
                }
            }
        }
    }

    private IReferencedBytes SendReceive(
        byte modbusCommand,
        IReferencedBytes queryParameters)
    {
        IReferencedBytes responseBytes;

        lock (_syncRoot)
        {
            SendQuery(modbusCommand, queryParameters);
            responseBytes = RetrieveResponse();
        }

        // The error check runs outside the lock. On error, the response is disposed while the
        // ClientException propagates.
        if (IsErrorResponse(responseBytes))
        {
            using (responseBytes)
            {
                throw new ClientException(RetrieveErrorMessage(responseBytes));
            }
        }

        return responseBytes;
    }

    private static bool IsErrorResponse(IReferencedBytes responsesBytes)
    {
        var errorIndex = 1;
        // Index 1 is the function code, and exception replies set its high bit; for example, 0x81
        // answers a failed read coils.
        return (responsesBytes[errorIndex] & 0x80) != 0;
    }

    private void SendQuery(byte modbusCommand, IReferencedBytes query)
    {
        using (var queryBytes = ConstructQuery(modbusCommand, query))
        {
            NetworkStream networkStream = _tcpClient.GetStream();
            // A network write failure and a disposed stream both surface as ClientException.
            try
            {
                StreamExtensions.WriteBytes(networkStream, queryBytes);
                // Incremented only after the frame is written, so a failed write leaves the id
                // unchanged for the next request.
                _transactionId++;
            }
            catch (IOException exception)
            {
                throw new ClientException(
                    "Произошла ошибка при отправке запроса по сети.",
                    exception);
            }
            catch (ObjectDisposedException exception)
            {
                throw new ClientException(
                    ConnectionClosedMessage,
                    exception);
            }
        }
    }

    /// <summary>
    /// Lays out an 8-byte prefix: the big-endian transaction id, protocol id 0, the length field 6,
    /// the unit identifier and the function code. The parameters follow from offset 8. For read
    /// coils with id 3, the prefix is 00 03 00 00 00 06 00 01.
    /// </summary>
    private IReferencedBytes ConstructQuery(byte modbusCommand, IReferencedBytes query)
    {
        var queryLength = 8 + query.Length;
        var queryBytes = _bytesMemoryManager.CreateReferencedBytes(queryLength);

        using (var requestIdBytes = ReferencedBytesFactory.Instance.ToBigEndian(_transactionId, _bytesMemoryManager))
        {
            using (var dataLengthBytes = ReferencedBytesFactory.Instance.ToBigEndian(RequestDataLength, _bytesMemoryManager))
            {
                using (var pduBytes = _bytesMemoryManager.CreateReferencedBytes(8))
                {
                    int startOffset = 0;
                    ByteArrayCopier.Copy(pduBytes, requestIdBytes, 0);
                    startOffset += requestIdBytes.Length;
                    ByteArrayCopier.Copy(pduBytes, ProtocolIdentifier, startOffset);
                    startOffset += ProtocolIdentifier.Length;
                    ByteArrayCopier.Copy(pduBytes, dataLengthBytes, startOffset);
                    startOffset += dataLengthBytes.Length;
                    // Direct buffer writes add pduBytes.Offset because the referenced bytes may be
                    // a slice of a larger buffer.
                    pduBytes.Buffer[pduBytes.Offset + startOffset] = UnitIdentifier;
                    startOffset++;
                    pduBytes.Buffer[pduBytes.Offset + startOffset] = modbusCommand;

                    ByteArrayCopier.Copy(queryBytes, pduBytes, 0);
                    ByteArrayCopier.Copy(queryBytes, query, 8);
                }
            }
        }

        return queryBytes;
    }

    private IReferencedBytes RetrieveResponse()
    {
        using (var responseBytes = _bytesMemoryManager.CreateReferencedBytes(
            MaxResponseLength))
        {
            NetworkStream networkStream = _tcpClient.GetStream();

            try
            {
                var receivedLength = 0;
                var expectedLength = ResponseHeaderLength;
                // First reads until the 6-byte header has arrived, then until the header plus the
                // byte count from its length field; the bound changes once six bytes are in.
                while (receivedLength < expectedLength)
                {
                    var readLength = networkStream.Read(
                        responseBytes.Buffer,
                        responseBytes.Offset + receivedLength,
                        MaxResponseLength - receivedLength);
                    // A zero-length read means the peer closed the connection. The IOException is
                    // caught below and wrapped like any other read error.
                    if (readLength == 0)
                    {
                        throw new IOException(ConnectionClosedMessage);
                    }

                    receivedLength += readLength;
                    if (receivedLength >= ResponseHeaderLength)
                    {
                        // Bytes 4 and 5 hold the big-endian count of bytes after the header; for
                        // example, 00 06 makes 12 bytes expected in total.
                        expectedLength = ResponseHeaderLength +
                            ((responseBytes.Buffer[responseBytes.Offset + 4] << 8) |
                             responseBytes.Buffer[responseBytes.Offset + 5]);
                    }
                }
            }
            catch (IOException exception)
            {
                throw new ClientException(
                    "Произошла ошибка во время чтение ответа от modbus сервера.",
                    exception);
            }
            catch (ObjectDisposedException exception)
            {
                throw new ClientException(
                    ConnectionClosedMessage,
                    exception);
            }

            int dataLengthIndex = responseBytes.Offset +
                                  DataLengthByteIndex;
            var dataLength = BitConverter.ToUInt16(
                responseBytes.Buffer,
                dataLengthIndex);
            // The returned slice skips the 6-byte header and starts at the unit identifier, which
            // is where the parsers index from.
            return 
                responseBytes.CreateSubReferencedBytes(
                    ResponseHeaderLength,
                    dataLength);
        }
    }

    public void Dispose()
    {
        _tcpClient.Dispose();
    }

    /// <summary>
    /// Maps the exception code at index 2 to a message. Codes 4 and 7 share one message, and
    /// unlisted codes get a generic one.
    /// </summary>
    private static string RetrieveErrorMessage(IReferencedBytes responseBytes)
    {
        var errorCodeIndex = 2;
        var errorCode = responseBytes[errorCodeIndex];
        switch (errorCode)
        {
            case 1: return "Принятый запрос не может быть обработан.";
            case 2: return "Адрес данных, указанный в запросе, недоступен.";
            case 3: return "Значение, содержащееся в поле данных запроса, является недопустимой величиной.";
            case 5: return "Ведомое устройство приняло запрос и обрабатывает его, но это требует много времени.";
            case 6: return "Ведомое устройство занято обработкой команды. Повторите запрос позже.";
            case 4:
            case 7: return "Ведомое устройство не может выполнить программную функцию, заданную в запросе. В процессе выполнения функции произошла ошибка.";
            case 8: return "Ведомое устройство при чтении расширенной памяти обнаружило ошибку паритета.";
            default: return "Произошла неизвестная ошибка.";
        }
    }
}
