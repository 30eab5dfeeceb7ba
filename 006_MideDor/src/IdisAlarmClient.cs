/*
 * Connects to an alarm service and exchanges a fixed handshake whose reply is length-prefixed.
 * Connect holds its own lock, returns at once after a successful login, and otherwise makes up to
 * two attempts. ExchangeHandshake, under a separate lock, writes the request to the inherited
 * network stream, then reads an 8-byte header followed by the payload.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using Gardalor.StringTypes;
using Basic;
using Basic.Utils;

class IdisAlarmClient : NetworkClientBase
{
	private static readonly byte[] HandshakeRequest = new byte[]
	{
		0x28, 0x36, 0x65, 0x00, 0x01, 0x00, 0x00, 0x00, 0x02
	};
	private bool _isConnected;
	private readonly byte[] _headerBuffer = new byte[8];
	private readonly object _connectLock = new object();
	private readonly object _handshakeLock = new object();

	public IdisAlarmClient(ConnectionParameters conParams, ExternalNetworkPortDescriptor portDescriptor)
		: base(conParams, portDescriptor)
	{
	}

	public override bool Connect()
	{

		lock (_connectLock)
		{
			if (_isConnected)
			{
				return true;
			}
			const int tryCount = 2;
			for (int i = 0; i < tryCount;)
			{
				ResetConnection();
				try
				{
					// Counted before opening, so an attempt that throws still uses up one of the
					// two tries.
					i++;
					OpenConnection();
					var ok = Login();
					_isConnected = ok;
					// A false login result is returned without retrying; only an exception leads
					// to a second attempt.
					return ok;
				}
				catch (Exception)
				{
					Logger.LogError("IDIS Alarm client connection error");
					ErrorCounters[21]++;
					Dispose();
				}
			}
			_isConnected = false;
			return false;
		}
	}

	public byte[] ExchangeHandshake()
	{
		lock (_handshakeLock)
		{
			networkStream.Write(HandshakeRequest, 0, HandshakeRequest.Length);
			StreamHelper.ReadExactly(networkStream, _headerBuffer, 0, _headerBuffer.Length);

			// Bytes 4 to 7 of the header hold the payload length; 00 00 10 00 gives 4096 bytes,
			// read in one chunk.
			var length = ((BigEndianReader)BigEndianReader.Instance()).ReadInt32(_headerBuffer, 4);

			if (length < 0)
			{
				throw new InvalidDataException("IDIS handshake response has invalid length");
			}

			using (var result = new MemoryStream())
			{
				var chunk = new byte[4096];
				var remaining = length;
				while (remaining > 0)
				{
					var toRead = Math.Min(remaining, chunk.Length);
					StreamHelper.ReadExactly(networkStream, chunk, 0, toRead);
					result.Write(chunk, 0, toRead);
					remaining -= toRead;
				}
				return result.ToArray();
			}
		}
	}
}
