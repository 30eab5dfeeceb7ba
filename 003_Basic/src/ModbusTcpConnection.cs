/*
 * Talks Modbus TCP to one device. Each request wraps a four-byte data block in a seven-byte header
 * plus the function code, sends it, and reads back one framed reply under a lock so that request
 * and reply stay paired. Discrete inputs and coils are read with function codes 2 and 1 and
 * unpacked into port lists, and single coils are written with function code 5. Replies whose
 * function code has the high bit set become a ModbusException with a text chosen from the
 * exception code. Connect must succeed before any read or write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Basic.Exceptions;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

public static class ModbusNetworkPorts
{
	/// <summary>
	/// This is the standard Modbus TCP port, used for both port values of the descriptor; the
	/// constructor looks up the configured external port for it.
	/// </summary>
	public const int DefaultPort = 502;
	public static readonly Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor ModbusPortDescriptor = new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor
		( 
			DefaultPort
			, DefaultPort
			, "Caldabex6xxxDetectionPortName"
			, null
			, Gardalor.IpDevices.NetworkPorts.NetworkPortType.Detection
			, System.Net.Sockets.ProtocolType.Tcp
		);
}

public class ModbusTcpConnection : IDisposable
{
	private const string SocketClosedMessage = "Соединение было закрыто.";

	private readonly IBytesMemoryManager _bytesMemoryManager;
	private readonly ITcpClient _tcpClient;
	private readonly string _host;
	private readonly int _port;
	private readonly ModbusDeviceInfo _modbusDeviceInfomation;

	/// <summary>
	/// Written into each request header and advanced only after a send succeeds; as a ushort it
	/// wraps from 65535 to 0.
	/// </summary>
	private ushort _transactionIdentifier;

	/// <summary>
	/// Ожидание единоразового доступа к modbus порту камеры.
	/// </summary>
	private readonly object _lockerPollerChannel = new object();

	/// <summary>
	/// Only creates the client and resolves the host and port; no connection is made until Connect
	/// is called.
	/// </summary>
	public ModbusTcpConnection(ConnectionParameters connectionParameters, ModbusDeviceInfo modbusDeviceInfomation
		, ITcpClientFactory tcpClientFactory
		, IBytesMemoryManager bytesMemoryManager)
	{
		_tcpClient = tcpClientFactory.CreateTcpClient(connectionParameters);
		_bytesMemoryManager = bytesMemoryManager;

		_host = connectionParameters.GetIpAddress();
		_port = connectionParameters.GetExternalNetworkPort(ModbusNetworkPorts.ModbusPortDescriptor);

		_modbusDeviceInfomation = modbusDeviceInfomation;
	}

	/// <summary>
	/// Подключиться к modbus серверу.
	/// </summary>
	public void Connect()
	{
		try
		{
			_tcpClient.Connect(_host, _port);
		}
		catch (Exception exception)
		{
			// Fatal runtime exceptions pass through unchanged, and every other failure is wrapped
			// in ConnectionException with the original as the inner exception.
			if (exception is System.Threading.ThreadAbortException || exception is System.StackOverflowException || exception is System.OutOfMemoryException)
				throw;
			throw new ConnectionException("Не удалось подключиться к modbus серверу.", exception);
		}
	}

	/// <summary>
	/// Дискретные входы.
	/// </summary>
	public List<DigitalPort> ReadDiscreteInputs()
	{
		return Read(2, _modbusDeviceInfomation.InputsBaseAddress, _modbusDeviceInfomation.InputsCount);
	}

	/// <summary>
	/// Дискретные выходы.
	/// </summary>
	public List<DigitalPort> GetDigitalOutputs()
	{
		return Read(1, _modbusDeviceInfomation.OutputsBaseAddress, _modbusDeviceInfomation.OutputsCount);
	}

	/// <summary>
	/// The data block is the start address followed by the quantity, both big-endian. For example,
	/// address 16 and quantity 8 give 00 10 00 08.
	/// </summary>
	private List<DigitalPort> Read(byte functionCode, ushort address, ushort portQuantity)
	{
		using (var data = RtcpPacketType.BigEndian.GetBytesRef(address, _bytesMemoryManager))
		using (var quantity = RtcpPacketType.BigEndian.GetBytesRef(portQuantity, _bytesMemoryManager))
		{
			using (var dataTmp = _bytesMemoryManager.CreateReferencedBytes(4))
			{
				ReferencedBytesExtensions.CopyFrom(dataTmp, data, 0);
				ReferencedBytesExtensions.CopyFrom(dataTmp, quantity, data.Length, 0, quantity.Length);
				using (var result = Query(functionCode, dataTmp))
				{
					return ParseDigitalPorts(result, portQuantity);
				}
			}
		}
	}

	/// <summary>
	/// Разбор дискретных портов.
	/// </summary>
	/// <param name="data">Пакет с данными.</param>
	/// <param name="portQuantity">Количество портов.</param>
	/// <returns>Диксретные порты.</returns>
	internal static List<DigitalPort> ParseDigitalPorts(IReferencedBytes data, int portQuantity)
	{
		// The reply view starts at the unit id, so byte 1 is the function code and byte 2 is the
		// count of data bytes that follow; that count must fit in what was received.
		if (data.Length < 3 || data[2] > data.Length - 3)
		{
			throw new ModbusException("Получен некорректный ответ от modbus сервера.");
		}

		var numberOfDataBytes = data[2];

		var result = new List<DigitalPort>(portQuantity);
		// Data bytes are taken in order after the byte count, and the bits of each byte
		// from least significant upwards. Numbering stops at portQuantity even when the last byte
		// has unused bits.
		for (int i = 0, k = 1; k <= numberOfDataBytes; k++)
		{
			int position = 2 + k;
			byte dataByte = data[position];

			// For example, with 10 ports and data bytes 0x05 and 0x02, ports 0 and 2 are 1 from
			// the first byte and port 9 is 1 from the second. A count smaller than needed yields
			// fewer than portQuantity entries.
			for (int j = 0; j < 8 && i < portQuantity; i++, j++)
			{
				int state = (dataByte >> j) & 1; // 1 or 0
				var digitalPort = new DigitalPort(i, state);

				result.Add(digitalPort);
			}
		}

		return result;
	}

	/// <summary>
	/// Записать в дискретный выход.
	/// </summary>
	/// <param name="address">Адрес дискретного выхода.</param>
	/// <param name="state">Состояние выхода.</param>
	public void WriteCoil(ushort address, bool state)
	{
		using (var data = RtcpPacketType.BigEndian.GetBytesRef(address, _bytesMemoryManager))
		using (var args = _bytesMemoryManager.CreateReferencedBytes(4))
		{
			// Function 5 takes FF 00 to switch the coil on and 00 00 to switch it off.
			var bytes = state ? TurnOn : TurnOff;

			ReferencedBytesExtensions.CopyFrom(args, data, 0);
			ReferencedBytesExtensions.CopyFrom(args, bytes, data.Length);

			// The reply is disposed at once, because only the error check inside Query matters
			// here.
			using (Query(5, args))
			{ }
		}
	}

	private IReferencedBytes Query(byte funcCode, IReferencedBytes data)
	{
		IReferencedBytes response;
		// The lock covers send and receive together, so concurrent callers cannot interleave
		// requests or read each other's replies; the error check runs after the lock is released.
		lock (_lockerPollerChannel)
		{
			SendMessage(funcCode, data);
			response = Receive();
		}

		if (IsError(response))
		{
			var description = GetErrorDescription(response);
			// The reply is disposed here because the caller never receives it once the exception
			// is thrown.
			response.Dispose();
			throw new ModbusException(description);
		}

		return response;
	}
	
	/// <summary>
	/// Written as the zero protocol identifier in the header.
	/// </summary>
	private static readonly byte[] ConstantBytes = {0x00, 0x00};

	private static readonly byte[] TurnOff = { 0x00, 0x00 };
	private static readonly byte[] TurnOn = { 0xFF, 0x00 };

	private static bool IsError(IReferencedBytes data)
	{
		// An exception reply echoes the function code with 0x80 added. For example, 0x82 comes
		// back for a failed read of discrete inputs.
		return data.Length > 1 && (data[1] & 0x80) != 0;
	}

	/// <summary>
	/// Отправить modbus запрос.
	/// </summary>
	/// <param name="funcCode">Код функции.</param>
	/// <param name="data">Сообщение.</param>
	private void SendMessage(byte funcCode, IReferencedBytes data)
	{
		using (var query = CreateQueryMessage(funcCode, data))
		{
			 var stream = _tcpClient.GetStream();
			 try
			{
				StreamExtensions.WriteBytes(stream, query);
				_transactionIdentifier++;
			}
			catch(IOException exception)
			{
				throw new ModbusException("Произошла ошибка при отправке запроса по сети.", exception);
			}
			catch (ObjectDisposedException exception)
			{
				throw new ModbusException(SocketClosedMessage, exception);
			}
		}
	}

	private IReferencedBytes CreateQueryMessage(byte code, IReferencedBytes data)
	{
		IReferencedBytes query;
		
		// The seven header bytes plus the function code come first, then the data; with the
		// four-byte blocks that both callers pass, the total is 12.
		int messageLength = 8 + data.Length;

		query = _bytesMemoryManager.CreateReferencedBytes(messageLength);
		
		using (var transactionIdentifierBytes = RtcpPacketType.BigEndian.GetBytesRef(_transactionIdentifier, _bytesMemoryManager))
		using (var protocolIdentifierBytes = RtcpPacketType.BigEndian.GetBytesRef((ushort)6, _bytesMemoryManager))
		using (var mergeDataToMessageLength = _bytesMemoryManager.CreateReferencedBytes(8))
		{
			int startIndex = 0;

			ReferencedBytesExtensions.CopyFrom(mergeDataToMessageLength, transactionIdentifierBytes, 0); startIndex += transactionIdentifierBytes.Length;
			ReferencedBytesExtensions.CopyFrom(mergeDataToMessageLength, ConstantBytes, startIndex); startIndex += ConstantBytes.Length;
			// The value 6 written here fills the header length field and counts the unit id, the
			// function code and a four-byte data block.
			ReferencedBytesExtensions.CopyFrom(mergeDataToMessageLength, protocolIdentifierBytes, startIndex); startIndex += protocolIdentifierBytes.Length;
			mergeDataToMessageLength.Buffer[mergeDataToMessageLength.Offset + startIndex] = _modbusDeviceInfomation.UnitId; startIndex++;
			mergeDataToMessageLength.Buffer[mergeDataToMessageLength.Offset + startIndex] = code;
			
			ReferencedBytesExtensions.CopyFrom(query, mergeDataToMessageLength, 0);
			ReferencedBytesExtensions.CopyFrom(query, data, 8);
		}

		return query;
	}

	/// <summary>
	/// Прочитать ответ от сервера.
	/// </summary>
	/// <returns>Ответ от сервера.</returns>
	private IReferencedBytes Receive()
	{
		// Sized for the largest length field value, plus the six header bytes before the data,
		// plus one.
		using (var headerData = _bytesMemoryManager.CreateReferencedBytes(65535 + 6 + 1))
		{
			var networkStream = _tcpClient.GetStream();
			var lengthOffset = 4 + headerData.Offset;
			var messageLength = RtcpPacketType.BigEndian.GetUInt16FromBytes(headerData.Buffer, lengthOffset);
			try
			{
				// The first six bytes hold the transaction id, the protocol id and the big-endian
				// length at offset 4. That length must cover at least the unit id and the function
				// code.
				int received = ReadAtLeast(networkStream, headerData, 0, 6, 65535 + 6 + 1);
				messageLength = RtcpPacketType.BigEndian.GetUInt16FromBytes(headerData.Buffer, lengthOffset);
				if (messageLength < 2)
				{
					throw new ModbusException("Получен некорректный ответ от modbus сервера.");
				}
				// Then reads until the whole message of 6 + length bytes has arrived; for example,
				// a length of 5 needs 11 bytes in total.
				ReadAtLeast(networkStream, headerData, received, 6 + messageLength, 65535 + 6 + 1);
			}
			catch (IOException exception)
			{
				throw new ModbusException("Произошла ошибка во время чтение ответа от modbus сервера.", exception);
			}
			catch (ObjectDisposedException exception)
			{
				throw new ModbusException(SocketClosedMessage, exception);
			}

			return headerData.CreateSubReferencedBytes(6, messageLength);
		}
	}

	private static int ReadAtLeast(Stream stream, IReferencedBytes buffer, int received, int required, int capacity)
	{
		while (received < required)
		{
			int count = stream.Read(buffer.Buffer, buffer.Offset + received, capacity - received);
			// Reading zero bytes means the peer closed the connection.
			if (count <= 0)
			{
				throw new ModbusException(SocketClosedMessage);
			}
			received += count;
		}
		return received;
	}

	#region IDisposable Members

	public void Dispose()
	{
		((IDisposable)_tcpClient).Dispose();
	}

	#endregion

	private static string GetErrorDescription(IReferencedBytes data)
	{
		// The exception code is byte 2 of the reply; a shorter reply falls through to the
		// unknown-error text.
		switch (data.Length > 2 ? data[2] : 0)
		{
			case 0x01:
				return "Принятый запрос не может быть обработан.";
			case 0x02:
				return "Адрес данных, указанный в запросе, недоступен.";
			case 0x03:
				return "Значение, содержащееся в поле данных запроса, является недопустимой величиной.";
			case 0x04:
			case 0x07:
				return "Ведомое устройство не может выполнить программную функцию, заданную в запросе. В процессе выполнения функции произошла ошибка.";
			case 0x05:
				return "Ведомое устройство приняло запрос и обрабатывает его, но это требует много времени.";
			case 0x06:
				return "Ведомое устройство занято обработкой команды. Повторите запрос позже.";
			case 0x08:
				return "Ведомое устройство при чтении расширенной памяти обнаружило ошибку паритета.";
			default:
				return "Произошла неизвестная ошибка.";
		}
	}
}
