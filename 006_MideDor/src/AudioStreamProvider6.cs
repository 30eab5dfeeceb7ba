using System;
using System.Linq;

using Basic.Data;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Custom;

using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Audio;
using MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Core;

internal class AudioStreamProvider6 : DLinkStreamBase
{
	private const int AacChannelsNumber = 1;
	private const int AdtsHeaderSize = 7;
	private const int MaxSoundFrameSize = 32000;
	private SoundFrameSource SoundAccumulator;
	private AudioCodec _decoder;
	public AudioStreamProvider6(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool PrepareConnection(System.Threading.CancellationToken cancellationToken)
	{
		string model = requestBuilder.GetModel();
		_decoder = null;

		// For these models the codec is read from the device at connect time; for all others it is
		// taken from the first AudioCodecHeader in the stream.
		if (model.Contains("6616") || model.Contains("2103") || model.Contains("2230") || model.Contains("2210"))
		{
			_decoder = requestBuilder.GetAudioCodec();
		}

		return base.PrepareConnection(cancellationToken);
	}

	protected override void StartStreaming(System.Threading.CancellationToken cancellationToken)
	{
		SoundAccumulator = new SoundFrameSource(ReferencedBytesFactory);
		SoundAccumulator.OnSoundFrame += base.PressRawFrame;

		var customSessionHeader =
			ServiceLocator.GetCustomHeader<HeaderChannel>(RtspSessionHeader);

		customSessionHeader.PacketReceived += OnCustomHeaderReceived;
		customSessionHeader.RegisterHeader<AudioCodecHeader>(cancellationToken);
	}

	protected override TransportPattern CreateSourceParameters()
	{
		return new ActiPacketReader(PacketPatterns.CreateDefault(), null);
	}

	protected void OnCustomHeaderReceived(CustomHeaderBase header, ByteDataChunk dataChunk)
	{
		var ch = header as AudioCodecHeader;

		// The decoder is chosen only once; later headers do not replace it, even if the camera
		// reports a different codec.
		if (ch != null && _decoder == null)
		{
			Logger.Log(string.Format(
				"Аудиокодек, установленный на камере :{0}\r\nsampleRate={1}\r\nbitsPerSample={2}\r\nchannelsNumber={3}\r\n",
				ch.CodecType,
				ch.SampleRate,
				ch.BitsPerSample,
				ch.ChannelsNumber));

			if (ch.CodecType == DLink_NIPCA_AudioCodecType.S16_LE ||
				ch.CodecType == DLink_NIPCA_AudioCodecType.S8 ||
				ch.CodecType == DLink_NIPCA_AudioCodecType.U16_LE ||
				ch.CodecType == DLink_NIPCA_AudioCodecType.U8)
			{
				_decoder = new PcmSoundFormat(ch.SampleRate, ch.BitsPerSample, ch.ChannelsNumber, GBitOrder.LittleEndian);
			}
			else if (ch.CodecType == DLink_NIPCA_AudioCodecType.MU_LAW)
			{
				_decoder = new G711UCodec(ch.SampleRate, ch.ChannelsNumber);
			}
			else if (ch.CodecType == DLink_NIPCA_AudioCodecType.G726)
			{
				// G726 ignores the reported sample rate and always decodes at 8000 Hz, big-endian.
				_decoder = new G726Codec(MaxSoundFrameSize, GBitOrder.BigEndian, 8000);
			}
			else if (ch.CodecType == DLink_NIPCA_AudioCodecType.AAC)
			{
				// AAC is always decoded as mono, whatever channel count the header gives.
				_decoder = new AacSoundFormat(AACProfile.AAC_LC, ch.SampleRate, ch.BitsPerSample, AacChannelsNumber, 0);
			}
			else if (ch.CodecType == DLink_NIPCA_AudioCodecType.A_LAW || ch.CodecType == DLink_NIPCA_AudioCodecType.A_LAW_2)
			{
				_decoder = new G711ACodec(ch.SampleRate, ch.ChannelsNumber);
			}
			else
			{
				// An unknown codec breaks the connection rather than letting frames through
				// without a decoder.
				throw new ConnectionException("Неизветсный аудиокодек E2FD9BA2-BF58-46F9-A98B-69BCEA1BE21B");
			}
		}

		// Each chunk is assumed to begin with one 7-byte ADTS header, so a 519-byte chunk yields
		// 512 bytes of raw AAC.
		if (_decoder is AacSoundFormat)
		{
			// (http://en.wikipedia.org/wiki/Advanced_Audio_Coding#Audio_Data_Transport_Stream_.28ADTS.29)
			// Согласно спецификации у AAC фрейма есть 7 байт заголовок.
			var newdataChunk = new ByteDataChunk(dataChunk.Buffer, dataChunk.BeginOffset + AdtsHeaderSize, dataChunk.Length - AdtsHeaderSize);
			SoundAccumulator.PushNextBuffer(newdataChunk, _decoder);
		}
		else
		{
			// If no decoder has been chosen yet, null is passed on.
			SoundAccumulator.PushNextBuffer(dataChunk, _decoder);
		}
	}

	protected override string BuildStreamUrl(string streamUrl)
	{
		var audioProfiles = requestBuilder.GetProfilesByType(streamUrl, DLink_NIPCA_ProfileType.Audio);

		if (audioProfiles.Count == 0)
		{
			throw new ConnectionException("На камере не удалось обнаружить ни одного аудио профиля BDD83939-CB3E-4CBC-8636-7851DB8E619B");
		}

		// Only the first audio profile is used when several exist.
		return audioProfiles.First().Url;
	}
}
