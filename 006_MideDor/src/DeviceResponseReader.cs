/*
 * Reads one ASCII response from a device network stream. It reads fixed-size headers and discards
 * packets whose index differs from the expected one. It checks the matching header, reads that
 * header's payload into the shared receive buffer and passes the decoded text to CheckResponse
 * before returning it. The header's Flags value serves as the payload length throughout, and the
 * buffer is replaced by a larger one whenever a payload does not fit.
 */
using Basic.Net;
using Basic.Net.ErrorHandling;
using Basic.Exceptions;
using System.Net.Sockets;
using System.Text;
using System;

internal class DeviceResponseReader : ResponseReaderBase 
{
	public DeviceResponseReader(NetworkStream networkStream, int retryTimes = 0)
		: base(networkStream, retryTimes)
	{
	}

	public string ReadAsciiResponse(int expectIndex)
	{
		PackedHeader header;
		// Headers with a different packet index are skipped together with their payload bytes.
		do
		{
			StreamUtils.ReadExactly(NetStream, ReceiveBuffer, 0, HeaderDeserializer.UnmanagedSize);
			header = HeaderDeserializer.Deserialize(ReceiveBuffer);
			if (header.PacketIndex != expectIndex && header.Flags > 0)
			{
				if (ReceiveBuffer.Length < header.Flags)
				{
					ReceiveBuffer = new Byte[(int)header.Flags];
				}
				StreamUtils.ReadExactly(NetStream, ReceiveBuffer, 0, header.Flags);
			}
		} while (header.PacketIndex != expectIndex);

		// Only a header whose Sequence equals 511 is accepted; any other value ends the read with
		// a protocol exception.
		if (header.Sequence != 511)
		{
			throw new ProtocolValidationException("Получен неверный заголовок от устройства");
		}
		if (header.Flags < 0)
		{
			throw new ProtocolValidationException("Получен неверный размер пакета");
		}
		if (ReceiveBuffer.Length < header.Flags)
		{
			ReceiveBuffer = new Byte[(int)header.Flags];
		}
		StreamUtils.ReadExactly(NetStream, ReceiveBuffer, 0, header.Flags);

		// Only the first Flags bytes are decoded, because the buffer may be longer after earlier,
		// larger payloads.
		string datagram = System.Text.Encoding.ASCII.GetString(ReceiveBuffer, 0, header.Flags);

		CheckResponse(datagram);

		return datagram;
	}
}
