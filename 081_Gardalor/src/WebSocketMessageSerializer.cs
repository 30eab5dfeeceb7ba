/*
 * Converts a CommandResponse to and from a binary frame. The frame starts with a 64-byte header:
 * 36 bytes of request id text, a 2-byte command type, a 2-byte message code, a 4-byte payload
 * length and 20 reserved bytes. The payload follows the header. Deserialize reads the fields in
 * exactly the order Serialize writes them, so the two methods must change together.
 */
using System;
using System.IO;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;

static class WebSocketMessageSerializer
{
    public static byte[] Serialize(CommandResponse commandResponse)
    {
        // Guid.ToString() gives the 36-character hyphenated form, which is all ASCII. UTF-8
        // therefore yields exactly the 36 bytes written below.
        var requestIdBytes = System.Text.Encoding.UTF8.GetBytes(commandResponse.RequestId.ToString());
        // BitConverter uses the machine's byte order, so both ends of the connection rely on
        // matching endianness.
        var commandTypeBytes = BitConverter.GetBytes((short)commandResponse.CommandType);
        var messageCodeBytes = BitConverter.GetBytes((short)commandResponse.MessageCode);
        var payloadLengthBytes = BitConverter.GetBytes(commandResponse.PayloadLength);

        // The MemoryStream wraps this fixed array and cannot grow. If ByteMessageLength is smaller
        // than the header plus the payload, a Write throws.
        var data = new byte[commandResponse.ByteMessageLength];
        using (var memoryStream = new MemoryStream(data))
        {
            memoryStream.Write(requestIdBytes, 0, 36);
            memoryStream.Write(commandTypeBytes, 0, 2);
            memoryStream.Write(messageCodeBytes, 0, 2);
            memoryStream.Write(payloadLengthBytes, 0, 4);
            memoryStream.Write(CommandResponse.Reserved, 0, 20);
            memoryStream.Write(commandResponse.Payload, 0, commandResponse.PayloadLength);
        }

        return data;
    }

    public static CommandResponse Deserialize(byte[] data)
    {
        using (var dataStream = new MemoryStream(data))
        {
            var requestIdBytes = new byte[36];
            dataStream.Read(requestIdBytes, 0, requestIdBytes.Length);
            // Guid.Parse throws a FormatException when the first 36 bytes are not valid GUID text.
            var requestId = Guid.Parse(System.Text.Encoding.UTF8.GetString(requestIdBytes));
            
            var commandTypeBytes = new byte[2];
            dataStream.Read(commandTypeBytes, 0, commandTypeBytes.Length);
            var commandType = (CommandType) BitConverter.ToInt16(commandTypeBytes, 0);
            
            var messageCodeBytes = new byte[2];
            dataStream.Read(messageCodeBytes, 0, messageCodeBytes.Length);
            var messageCode = (MessageCode) BitConverter.ToInt16(messageCodeBytes, 0);
            
            var payloadLengthBytes = new byte[4];
            dataStream.Read(payloadLengthBytes, 0, payloadLengthBytes.Length);
            var payLoadLength = BitConverter.ToInt32(payloadLengthBytes, 0);
            
            var reservedData = new byte[20];
            // These bytes are read only to move the stream past them and are then discarded.
            dataStream.Read(reservedData, 0, reservedData.Length);
			
            var payloadData = new byte[payLoadLength];
            dataStream.Read(payloadData, 0, payloadData.Length);

            return new CommandResponse(
                requestId,
                commandType,
                messageCode,
                payloadData);
        }
    }
}
