/*
 * Opens two TCP connections to the camera, one for control and one for data, authenticates over
 * them and then cuts the data connection into typed packets. Connect must succeed before Painter
 * is called, since it sets both streams and the four frame sizes. Painter then runs a StreamWorker
 * synchronously on the data stream. StreamWorker reads into a shared parser buffer, splits it into
 * packets using a 16-byte PacketHeader5, and passes each payload to the video callback as the Main
 * or Extra stream or to the sound callback.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

public class MideDorConnection
{
	/// <summary>
	/// Default ports, used when the constructor gets 0 for a port; CameraStreamProvider6 also uses
	/// them as keys into its port storage.
	/// </summary>
	public const int ControlPort = 9000;
	public const int StreamPort = 9001;

	protected TcpClient DataClient;
	protected TcpClient ControlClient;
	protected string Host;
	protected byte[] _responseBuf;

	protected Stream ControlStream;
	protected Stream DataStream;

	// frame callbacks
	private Action<Basic.Data.ByteDataChunk> _soundCallback;
	private Action<Basic.Data.ByteDataChunk, Gardalor.StreamTypes> _videoCallback;

	// video frame sizes
	private int _frameWidth;
	private int _frameHeight;
	private int _frameWidth2;
	private int _frameHeight2;

	protected bool UseIpv6;

	protected int StreamPortNumber = StreamPort;
	protected int ControlPortNumber = ControlPort;

	public Stream ControlStreamOut
	{
		get
		{
			return this.ControlStream;
		}
	}
	/// <summary>
	/// These four properties return the sizes read during authentication; each stays 0 until
	/// authentication succeeds.
	/// </summary>
	public int PrimaryStreamId
	{
		get
		{
			return this._frameWidth;
		}
	}
	public int PrimaryStreamFlags
	{
		get
		{
			return this._frameHeight;
		}
	}
	public int SecondaryStreamId
	{
		get
		{
			return this._frameWidth2;
		}
	}
	public int SecondaryStreamFlags
	{
		get
		{
			return this._frameHeight2;
		}
	}
	/// <summary>
	/// _vidPort becomes the control port and _datPort the stream port; a value of 0 keeps 9000 or
	/// 9001.
	/// </summary>
	public MideDorConnection(string c_ip, int _vidPort, int _datPort, bool useIpv6)
	{
		this.Host = c_ip;

		this.UseIpv6 = useIpv6;

		if (_vidPort != 0)
			this.ControlPortNumber = _vidPort;

		if (_datPort != 0)
			this.StreamPortNumber = _datPort;
	}
	/// <summary>
	/// Steps run in order and stop at the first failure: control connect, then data connect, then
	/// authentication, which needs both clients.
	/// </summary>
	public virtual bool Connect()
	{
		if (!this.TryConnectVideo())
		{
			return false;
		}
		if (!this.TryConnectData())
		{
			return false;
		}
		if (!this.TryAuthentificateVideoStream())
		{
			return false;
		}
		return true;
	}
	public virtual void Disconnect()
	{
		//close all clients on exit
		NetworkExtensions.CloseSafely(this.ControlClient);
		NetworkExtensions.CloseSafely(this.DataClient);
	}
	/// <summary>
	/// Stores the callbacks and blocks until the worker's read loop ends; bSound decides whether
	/// type 0x01 packets reach soundCallback.
	/// </summary>
	public virtual void Painter(Action<Basic.Data.ByteDataChunk, Gardalor.StreamTypes> vidCallback, Action<Basic.Data.ByteDataChunk> soundCallback, bool bSound, CancellationToken ctkn)
	{
		_videoCallback = vidCallback;
		_soundCallback = soundCallback;

		StreamWorker worker = new StreamWorker(this.DataStream, _videoCallback, _soundCallback, bSound);
		worker.DataReceiver(ctkn);
	}
	private bool TryConnectData()
	{
		try
		{
			// Closing any earlier client first lets Connect be retried without keeping an earlier
			// socket open.
			NetworkExtensions.CloseSafely(this.DataClient);

			this.DataClient = TcpClientFactory.CreateTcpClient(false, UseIpv6);

			this.DataClient.Connect(this.Host, this.StreamPortNumber);

			return true;
		}
		catch (System.Exception e)
		{
			// Only the data client is closed here; the control client opened just before stays
			// open until Disconnect.
			NetworkExtensions.CloseSafely(this.DataClient);

			LogFacade.LogDebugMessage(String.Format("Неудачное установление соединения с камерой.\n{0}", e));

			return false;
		}
	}
	private bool TryAuthentificateVideoStream()
	{
		try
		{
			//авторизация происходит в три этапа:
			//1. Отправка стандартного запроса аутентификации.
			//2. Проверка успешности авторизации.
			//3. Получение параметров потока

			//буфер для первой авторизации
			byte[] buff1 =
				new byte[] { 1, 0, 34, 0, 0, 0, 12, 0, 3, 0, 0, 0 };

            //буфер для второй авторизации
            byte[] buff2 =
                new byte[] { 1, 0, 2, 0, 0, 0, 12, 0, 1, 0, 0, 0 };

            _responseBuf = new byte[64];

			// Requests go out on the control stream and replies come back on the data stream.
			this.ControlStream = this.ControlClient.GetStream();
			this.DataStream = this.DataClient.GetStream();

			//первый раз отправляем запрос аутентификации и получаем код камеры
			ControlStream.Write(buff1, 0, buff1.Length);
			// A single Read may return fewer than 16 bytes, and that fails authentication without
			// a retry.
			int readCount = DataStream.Read(_responseBuf, 0, 16);

			//проверка кол-ва принятых байт на данном этапе аутентификации
			if (readCount != 16)
			{
				LogFacade.LogDebugMessage("readCount равно " + readCount.ToString() + " вместо 16. Аутентификация не пройдена");
				return false;
			}

			//второй раз отправляем запрос авторизации, получаем подтверждение и приступаем к получению параметров потока
			ControlStream.Write(buff2, 0, buff2.Length);

			//высчитываем размеры видеоэлемента по полученным данным
			this._frameWidth = _responseBuf[5] << 8 | _responseBuf[4];
			this._frameHeight = _responseBuf[7] << 8 | _responseBuf[6];
			this._frameWidth2 = _responseBuf[9] << 8 | _responseBuf[8];
			this._frameHeight2 = _responseBuf[11] << 8 | _responseBuf[10];

			LogFacade.LogDebugMessage("Аутентификация пройдена");
			return true;
		}
		catch (Exception e)
		{
			// Any exception closes both clients, so Connect returns false with nothing left open.
			NetworkExtensions.CloseSafely(this.ControlClient);
			NetworkExtensions.CloseSafely(this.DataClient);

			LogFacade.LogDebugMessage("Аутентификация не пройдена." + e);
			return false;
		}
	}
	private bool TryConnectVideo()
	{
		try
		{
			NetworkExtensions.CloseSafely(this.ControlClient);

			this.ControlClient = TcpClientFactory.CreateTcpClient(false, UseIpv6);

			this.ControlClient.Connect(this.Host, this.ControlPortNumber);

			return true;
		}
		catch (System.Exception e)
		{
			NetworkExtensions.CloseSafely(this.ControlClient);
			LogFacade.LogDebugMessage(String.Format("Неудачное установление соединения с камерой.\n{0}", e));

			return false;
		}
	}
}
/// <summary>
/// Reads one packet header: Type is byte 0 and PayloadLength is a little-endian 32-bit value from
/// bytes 4 to 7, e.g. 00 10 00 00 gives 4096; a set top bit yields a negative length, which
/// StreamWorker rejects.
/// </summary>
public class PacketHeader5
{
	public readonly Byte Type;
	public readonly int PayloadLength;

	public PacketHeader5(Byte[] _buffData, int _offset, int _length)
	{
		this.Type = _buffData[_offset];

		this.PayloadLength = _buffData[_offset + 4] |
			_buffData[_offset + 5] << 8 |
			_buffData[_offset + 6] << 16 |
			_buffData[_offset + 7] << 24;
	}

	//data header length
	public static readonly int HeaderSize = 16;
}
/// <summary>
/// Parses the data stream in the FrameParserBase buffer, where StartOffset marks the first unparsed
/// byte, DataEnd the end of buffered data, and Count the bytes between them.
/// </summary>
public class StreamWorker : FrameParserBase
{
	private readonly Action<Basic.Data.ByteDataChunk, Gardalor.StreamTypes> _callbackVideo;
	private readonly Action<Basic.Data.ByteDataChunk> _callbackSound;
	private readonly Boolean _byteSound;

	public override Basic.Parsing.TransportLevel.ParserType ParserType { get { return Basic.Parsing.TransportLevel.ParserType.One_Stream_With_RTD; } }

	public StreamWorker(Stream _stream, Action<Basic.Data.ByteDataChunk, Gardalor.StreamTypes> callbackVideo, Action<Basic.Data.ByteDataChunk> callbackSound, Boolean bSound)
	{
		this.InputStream = _stream;
		this._callbackVideo = callbackVideo;
		this._callbackSound = callbackSound;
		this.RequiredLength = PacketHeader5.HeaderSize;
		this._byteSound = bSound;
	}
	public virtual void DataReceiver(CancellationToken ctkn)
	{
		Int32 currentReadCount = 0;

		// Each pass reads up to 102400 bytes at DataEnd; the loop ends when a read returns 0, and
		// cancellation is checked only after a read returns.
		while ((currentReadCount = this.InputStream.Read(Buffer, DataEnd, 102400)) > 0 && !ctkn.IsCancellationRequested)
		{
			this.DataEnd += currentReadCount;
			this.Count = this.DataEnd - this.StartOffset;

			if (currentReadCount <= 0)
				throw new Basic.Exceptions.ConnectionException("Ошибка чтения из сокета 1");

			if (this.Count < RequiredLength) //header length is 16 byte always
				continue;

			// One read may hold several packets; each pass handles one header and its payload.
			while (this.Count >= RequiredLength)
			{
				PacketHeader5 item = new PacketHeader5(Buffer, StartOffset, this.Count);
				// A negative length, or one whose packet size would overflow int, ends the session
				// with an exception.
				if (item.PayloadLength < 0 || item.PayloadLength > Int32.MaxValue - PacketHeader5.HeaderSize)
					throw new Basic.Exceptions.ConnectionException("Некорректный размер полезной нагрузки: " + item.PayloadLength.ToString());

				// Until the whole packet is buffered, data is moved to the front whenever less
				// than 102400 bytes remain free, and then more is read.
				while (this.Count < (item.PayloadLength + PacketHeader5.HeaderSize))
				{
					if (this.BufferCapacity - this.DataEnd < 102400)
					{
						// copy partial data to the beginning of buffer
						System.Buffer.BlockCopy(Buffer, this.StartOffset, Buffer, 0, this.Count);

						// adjust pointers
						this.StartOffset = 0;
						this.DataEnd = this.Count;
					}

					// increase buffsize
					base.ReadFromStream(102400);
				}

				// StartOffset moves past the packet and the chunk covers only the payload: a
				// packet at 0 with length 100 gives StartOffset 116, BeginOffset 16 and Length
				// 100.
				this.StartOffset = this.StartOffset + (item.PayloadLength + PacketHeader5.HeaderSize);
				this.Count = this.DataEnd - this.StartOffset;

				this.DataChunk.BeginOffset = this.StartOffset - item.PayloadLength;
				this.DataChunk.Length = item.PayloadLength;

				// The same DataChunk object is re-pointed for every packet. Types 0x00 and 0x80 go
				// to Main, 0x02 and 0x82 go to Extra, and 0x01 goes to sound only when enabled;
				// every other type, including 0x01 with sound off, is only logged.
				if (item.Type == 0x00 || item.Type == 0x80) // не звуковой сигнал
				{
					_callbackVideo(this.DataChunk, Gardalor.StreamTypes.Main);
				}
				else if (item.Type == 0x02 || item.Type == 0x82)
				{
					_callbackVideo(this.DataChunk, Gardalor.StreamTypes.Extra);
				}
				else if (this._byteSound && item.Type == 0x01) //сигнал
				{
					this._callbackSound(this.DataChunk);
				}
				else
				{
					LogFacade.LogDebugMessage(
						"\nНеизвестный тип полезной нагрузки: 0x" + ((Byte)item.Type).ToString("x2") +
						"\nРазмер полезной нагрузки: " + this.DataChunk.Length.ToString());
				}
			}

			// Whatever is left is shorter than a header, so it moves to the front and the next
			// read appends after it.
			if (this.Count != 0)
			{
				System.Buffer.BlockCopy(Buffer, this.StartOffset, this.Buffer, 0, this.Count);
			}

			this.StartOffset = 0;
			this.DataEnd = this.Count;

			// Called with the same 102400 bytes that the next Read asks for.
			base._ensureMemory(102400);
		}
	}
}
