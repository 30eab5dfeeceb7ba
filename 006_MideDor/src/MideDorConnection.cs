using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

public class CameraConnection
{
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
	public CameraConnection(string c_ip, int _vidPort, int _datPort, bool useIpv6)
	{
		this.Host = c_ip;

		this.UseIpv6 = useIpv6;

		if (_vidPort != 0)
			this.ControlPortNumber = _vidPort;

		if (_datPort != 0)
			this.StreamPortNumber = _datPort;
	}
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
		SocketCloser.ReleaseClient(this.ControlClient);
		SocketCloser.ReleaseClient(this.DataClient);
	}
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
			SocketCloser.ReleaseClient(this.DataClient);

			this.DataClient = SocketFactory.CreateClient(false, UseIpv6);

			this.DataClient.Connect(this.Host, this.StreamPortNumber);

			return true;
		}
		catch (System.Exception e)
		{
			SocketCloser.ReleaseClient(this.DataClient);

			Logger.Log(String.Format("Неудачное установление соединения с камерой.\n{0}", e));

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

			this.ControlStream = this.ControlClient.GetStream();
			this.DataStream = this.DataClient.GetStream();

			//первый раз отправляем запрос аутентификации и получаем код камеры
			ControlStream.Write(buff1, 0, buff1.Length);
			int readCount = DataStream.Read(_responseBuf, 0, 16);

			//проверка кол-ва принятых байт на данном этапе аутентификации
			if (readCount != 16)
			{
				Logger.Log("readCount равно " + readCount.ToString() + " вместо 16. Аутентификация не пройдена");
				return false;
			}

			//второй раз отправляем запрос авторизации, получаем подтверждение и приступаем к получению параметров потока
			ControlStream.Write(buff2, 0, buff2.Length);

			//высчитываем размеры видеоэлемента по полученным данным
			this._frameWidth = _responseBuf[5] << 8 | _responseBuf[4];
			this._frameHeight = _responseBuf[7] << 8 | _responseBuf[6];
			this._frameWidth2 = _responseBuf[9] << 8 | _responseBuf[8];
			this._frameHeight2 = _responseBuf[11] << 8 | _responseBuf[10];

			Logger.Log("Аутентификация пройдена");
			return true;
		}
		catch (Exception e)
		{
			SocketCloser.ReleaseClient(this.ControlClient);
			SocketCloser.ReleaseClient(this.DataClient);

			Logger.Log("Аутентификация не пройдена." + e);
			return false;
		}
	}
	private bool TryConnectVideo()
	{
		try
		{
			SocketCloser.ReleaseClient(this.ControlClient);

			this.ControlClient = SocketFactory.CreateClient(false, UseIpv6);

			this.ControlClient.Connect(this.Host, this.ControlPortNumber);

			return true;
		}
		catch (System.Exception e)
		{
			SocketCloser.ReleaseClient(this.ControlClient);
			Logger.Log(String.Format("Неудачное установление соединения с камерой.\n{0}", e));

			return false;
		}
	}
}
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
public class StreamWorker : IChunkReaderInit
{
	private readonly Action<Basic.Data.ByteDataChunk, Gardalor.StreamTypes> _callbackVideo;
	private readonly Action<Basic.Data.ByteDataChunk> _callbackSound;
	private readonly Boolean _byteSound;

	public override Basic.Parsing.TransportLevel.ParserType GetParserType() { return Basic.Parsing.TransportLevel.ParserType.One_Stream_With_RTD; }

	public StreamWorker(Stream _stream, Action<Basic.Data.ByteDataChunk, Gardalor.StreamTypes> callbackVideo, Action<Basic.Data.ByteDataChunk> callbackSound, Boolean bSound)
	{
		this._streamToRead = _stream;
		this._callbackVideo = callbackVideo;
		this._callbackSound = callbackSound;
		this.remainingThreshold = PacketHeader5.HeaderSize;
		this._byteSound = bSound;
	}
	public virtual void DataReceiver(CancellationToken ctkn)
	{
		Int32 currentReadCount = 0;

		while ((currentReadCount = this._streamToRead.Read(buffer, bufferLength, 102400)) > 0 && !ctkn.IsCancellationRequested)
		{
			this.bufferLength += currentReadCount;
			this._count = this.bufferLength - this.readPosition;

			if (currentReadCount <= 0)
				throw new Basic.Exceptions.ConnectionException("Ошибка чтения из сокета 1");

			if (this._count < remainingThreshold) //header length is 16 byte always
				continue;

			while (this._count >= remainingThreshold)
			{
				PacketHeader5 item = new PacketHeader5(buffer, readPosition, _count);
				if (item.PayloadLength < 0 || item.PayloadLength > Int32.MaxValue - PacketHeader5.HeaderSize)
					throw new Basic.Exceptions.ConnectionException("Некорректный размер полезной нагрузки: " + item.PayloadLength.ToString());

				while (this._count < (item.PayloadLength + PacketHeader5.HeaderSize))
				{
					if (this.streamOffset - this.bufferLength < 102400)
					{
						// copy partial data to the beginning of buffer
						Buffer.BlockCopy(buffer, this.readPosition, buffer, 0, this._count);

						// adjust pointers
						this.readPosition = 0;
						this.bufferLength = this._count;
					}

					// increase buffsize
					base.BufferExpand(102400);
				}

				this.readPosition = this.readPosition + (item.PayloadLength + PacketHeader5.HeaderSize);
				this._count = this.bufferLength - this.readPosition;

				this.currentChunk.BeginOffset = this.readPosition - item.PayloadLength;
				this.currentChunk.Length = item.PayloadLength;

				if (item.Type == 0x00 || item.Type == 0x80) // не звуковой сигнал
				{
					_callbackVideo(this.currentChunk, Gardalor.StreamTypes.MAIN);
				}
				else if (item.Type == 0x02 || item.Type == 0x82)
				{
					_callbackVideo(this.currentChunk, Gardalor.StreamTypes.ADDITIONAL);
				}
				else if (this._byteSound && item.Type == 0x01) //сигнал
				{
					this._callbackSound(this.currentChunk);
				}
				else
				{
					Logger.Log(
						"\nНеизвестный тип полезной нагрузки: 0x" + ((Byte)item.Type).ToString("x2") +
						"\nРазмер полезной нагрузки: " + this.currentChunk.Length.ToString());
				}
			}

			if (this._count != 0)
			{
				Buffer.BlockCopy(buffer, this.readPosition, this.buffer, 0, this._count);
			}

			this.readPosition = 0;
			this.bufferLength = this._count;

			base.BufferNarrow(102400);
		}
	}
}
