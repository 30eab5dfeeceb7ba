using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;
using MacroscopSDK;
using MideDor.DevCon.Torvizo.Models.V_Series;
using MideDor.DevCon.Torvizo.Models.V_Series.Detection;
using MideDor.DevCon.Torvizo.Models.V_Series.Video;
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public abstract class TorvizoStreamBase : CameraStreamBase
{
	private Torvizo_VSeries_DetectionHelper detectionHelper;

	private readonly VideoCodec2 nalUnitValidator;

	private VideoStreamDecoder mainVideoSource;

	private VideoStreamDecoder altVideoSource;

	private AudioFrameDispatcher soundSource;

	private TcpClient tcpClient;

	private NetworkStream networkStream;

	private int port;

	private readonly bool hasAltStream;

	private byte[] nalStartCode = new byte[]
	{
		0,
		0,
		0,
		1
	};

	private readonly CodecBase soundFormat = new PcmSoundFormat(8000, 16, 1, GBitOrder.LittleEndian);

	protected TorvizoStreamBase(ConnectionParameters conParams, SubStreamParameters[] subParams) : base(conParams, subParams)
	{
		if (subParams.Length > 1)
		{
			this.hasAltStream = true;
		}
		bool b = base._nuiClJbGkeymSE2uSX5lX0Yltnh("usenalunitvalidation", false);
		this.nalUnitValidator = new NalUnitValidator(b);
	}

	protected override bool OpenStream(CancellationToken b)
	{
		this.port = (this.conParams.ExternalNetworkPortStorage[TorvizoDeviceFinder.DefaultVideoPort].IsExternallyDefined ? this.conParams.ExternalNetworkPortStorage[TorvizoDeviceFinder.DefaultVideoPort].PortValue : TorvizoDeviceFinder.DefaultVideoPort);
		if (this.conParams.IsCamMDEnabled)
		{
			this.detectionHelper = new Torvizo_VSeries_DetectionHelper(this.conParams, new Action<System.Windows.Rect[]>(base._anV9rVcWonlyTXamChieRPQtjVg), new Action(base._QUp1Hi7XEqQxOULbKOmAUk8OzZj));
			this.detectionHelper.Initialize();
		}
		return this.Connect() && this.Authenticate();
	}

	private bool Connect()
	{
		this.tcpClient = SocketFactory.CreateClient(this.conParams.IsNarrow, this.conParams.IsIpv6Enabled);
		this.tcpClient.Connect(this.ipAddress, this.port);
		this.networkStream = this.tcpClient.GetStream();
		return true;
	}

	private bool Authenticate()
	{
		byte[] source = new byte[]
		{
			49,
			48,
			49,
			94
		};
		byte[] bytes = Encoding.UTF8.GetBytes(this.credentials.UserName);
		byte[] source2 = new byte[]
		{
			94
		};
		byte[] bytes2 = Encoding.UTF8.GetBytes(this.credentials.Password);
		byte[] source3 = new byte[]
		{
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10
		};
		byte[] array = ByteArrayJoiner.Concat2(ByteArrayJoiner.Concat2(ByteArrayJoiner.Concat2(ByteArrayJoiner.Concat2(source, bytes), source2), bytes2), source3);
		this.networkStream.Write(array, 0, array.Length);
		array = new byte[]
		{
			49,
			51,
			48,
			94,
			48,
			94,
			48,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			55,
			50,
			94,
			48,
			94,
			48,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			52,
			50,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			48,
			50,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			56,
			51,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			53,
			51,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			52,
			57,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			56,
			52,
			94,
			48,
			94,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			56,
			53,
			94,
			48,
			94,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			52,
			48,
			94,
			48,
			94,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			56,
			54,
			94,
			48,
			94,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			50,
			57,
			94,
			48,
			94,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10
		};
		if (!this.hasAltStream)
		{
			byte[] source4 = new byte[]
			{
				49,
				48,
				51,
				94,
				48,
				94,
				48,
				36,
				36,
				98,
				111,
				117,
				110,
				100,
				97,
				114,
				121,
				13,
				10
			};
			array = ByteArrayJoiner.Concat2(array, source4);
		}
		else
		{
			byte[] source5 = new byte[]
			{
				49,
				48,
				51,
				94,
				48,
				94,
				48,
				36,
				36,
				98,
				111,
				117,
				110,
				100,
				97,
				114,
				121,
				13,
				10,
				49,
				56,
				48,
				94,
				48,
				94,
				48,
				36,
				36,
				98,
				111,
				117,
				110,
				100,
				97,
				114,
				121,
				13,
				10
			};
			array = ByteArrayJoiner.Concat2(array, source5);
		}
		if (this.conParams.IsSoundOn)
		{
			byte[] source6 = new byte[]
			{
				49,
				48,
				56,
				94,
				48,
				94,
				48,
				36,
				36,
				98,
				111,
				117,
				110,
				100,
				97,
				114,
				121,
				13,
				10
			};
			array = ByteArrayJoiner.Concat2(array, source6);
		}
		if (this.conParams.IsCamMDEnabled)
		{
			byte[] source7 = new byte[]
			{
				49,
				50,
				50,
				94,
				48,
				36,
				36,
				98,
				111,
				117,
				110,
				100,
				97,
				114,
				121,
				13,
				10
			};
			array = ByteArrayJoiner.Concat2(array, source7);
		}
		this.networkStream.Write(array, 0, array.Length);
		byte[] array3 = new byte[32];
		int num = this.networkStream.Read(array3, 0, 21);
		switch (Encoding.UTF8.GetString(array3, 0, 3))
		{
		case "201":
			this.Logger.Log("Аутентификация пройдена успешно.");
			return true;
		case "202":
			this.Logger.Log("Аутентификация не пройдена. Логин или пароль неверны.");
			throw new UnauthorizedException();
		default:
			this.Logger.LogError("Аутентификация не пройдена. Ответ камеры: " + Encoding.UTF8.GetString(array3, 0, num));
			throw new UnauthorizedException();
		}
	}

	protected override void ClearSources()
	{
		if (this.tcpClient != null)
		{
			this.tcpClient.Close();
			this.tcpClient = null;
		}
	}

	protected override void PlaybackLoop(CancellationToken b)
	{
		this.mainVideoSource = new VideoStreamDecoder(this.memoryManager);
		this.mainVideoSource._XMFYaJcsro6e22AZ6uy5USXXiRA += new Action<RawVideoFrame>(this.OnMainVideoFrame);
		if (this.hasAltStream)
		{
			this.altVideoSource = new VideoStreamDecoder(this.memoryManager);
			this.altVideoSource._XMFYaJcsro6e22AZ6uy5USXXiRA += new Action<RawVideoFrame>(this.OnAltVideoFrame);
		}
		this.soundSource = new AudioFrameDispatcher(this.memoryManager);
		this.soundSource._D1WCAGcpn7Ft5eN5ap8xlrpxk4J += new Action<RawSoundFrame>(this.OnSoundFrame);
		ChunkReader3 chunkReader = ServiceLocator._BuluwqSWHIPFPF0cCxFjsVcROpQ<ChunkReader3>(this._dOhAuJcc7qpgMCYjUfE4jq5VXH4);
		while (!b.IsCancellationRequested)
		{
			ByteDataChunk b2 = chunkReader._BucX2SqW3nzGDLElGtlfTNgEyuq(b);
			this.ProcessChunk(b2);
		}
	}

	protected override ParserParameters CreateRtpParser()
	{
		byte[] array = new byte[]
		{
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10
		};
		return new PatternParser3(this.networkStream, array, array, IncomingBorder.None);
	}

	private void ProcessChunk(ByteDataChunk b)
	{
		if (b.Length <= 6)
		{
			return;
		}
		switch ((KmrnPayloadType)int.Parse(Encoding.UTF8.GetString(b.Buffer, b.BeginOffset, 3)))
		{
		case KmrnPayloadType.MainVideo:
			this.ProcessVideoChunk(b, ChannelStreamTypes.Primary);
			break;
		case KmrnPayloadType.AlternativeVideo:
			this.ProcessVideoChunk(b, ChannelStreamTypes.ExtraStream);
			break;
		case KmrnPayloadType.Audio:
			this.ProcessAudioChunk(b);
			break;
		case KmrnPayloadType.Detection:
			this.ProcessDetectionChunk(b);
			break;
		}
	}

	private void ProcessVideoChunk(ByteDataChunk b, ChannelStreamTypes c)
	{
		if (b == null || b.Length == 0)
		{
			return;
		}
		int num = ByteSearch.IndexOf2(b, this.nalStartCode);
		if (num == -1)
		{
			return;
		}
		int num2 = num - b.BeginOffset;
		b.BeginOffset = num;
		b.Length -= num2;
		if (c == ChannelStreamTypes.Primary)
		{
			this.mainVideoSource._BRlI5dtpZS0Ezdab7msWVDdxtQb(b, true, this.nalUnitValidator);
			return;
		}
		if (c == ChannelStreamTypes.ExtraStream)
		{
			this.altVideoSource._BRlI5dtpZS0Ezdab7msWVDdxtQb(b, true, this.nalUnitValidator);
		}
	}

	protected virtual void OnMainVideoFrame(RawVideoFrame b)
	{
		base._drJpNOPQyE5ztEsb6vXd5z9w8MQ(ChannelStreamTypes.Primary, b);
	}

	protected virtual void OnAltVideoFrame(RawVideoFrame b)
	{
		base._drJpNOPQyE5ztEsb6vXd5z9w8MQ(ChannelStreamTypes.ExtraStream, b);
	}

	private void ProcessAudioChunk(ByteDataChunk b)
	{
		if (b == null || b.Length == 0)
		{
			return;
		}
		this.soundSource._cQEb5AQb0rQZ49GNo7ve6GaWeEAA(b, this.soundFormat);
	}

	protected void ProcessDetectionChunk(ByteDataChunk b)
	{
		if (b == null || 0 >= b.Length)
		{
			return;
		}
		if (this.conParams.IsCamMDEnabled)
		{
			this.detectionHelper.ProcessDetectionData(b);
		}
	}

	private void OnSoundFrame(RawSoundFrame b)
	{
		base._hJeKqP3JEJbW52vbeC6O7T2ch50(ChannelStreamTypes.PrimarySecondary, b);
		if (this.hasAltStream)
		{
			base._hJeKqP3JEJbW52vbeC6O7T2ch50(ChannelStreamTypes.ExtraArchiveStream, b);
		}
	}
}
