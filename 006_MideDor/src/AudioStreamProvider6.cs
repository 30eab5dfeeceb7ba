/*
 * Delivers camera audio as secondary frames. OpenStream must run before PlaybackLoop: for some
 * model names it takes a decoder from the device's codec configuration, and otherwise leaves the
 * decoder null. PlaybackLoop runs a header parser over frameSource and sends each AudioCodecHeader
 * packet to OnCustomHeaderReceived. If no decoder exists yet, the handler builds one from the
 * first header's fields. It then pushes the payload into a SoundFrameSource, which raises
 * PushSecondaryFrame. BuildStreamUrl picks the camera's first audio profile.
 */
using System;
using System.Linq;

using Basic.Data;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Custom;

using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Audio;
using MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Core;
// The framework names joined to the built classes doing that work (README).
using HeaderChannel = SingleParser;
using ActiPacketReader = CustomStreamParser;
using PcmSoundFormat = PcmAudioFormat;
using AacSoundFormat = AacCodec;

internal class AudioStreamProvider6 : DLinkStreamBase
{
	/// <summary>
	/// AAC decoders always get one channel, whatever channel count the header reports.
	/// </summary>
	private const int AacChannelsNumber = 1;
	private const int AdtsHeaderSize = 7;
	private const int MaxSoundFrameSize = 32000;
	private SoundFrameSource SoundAccumulator;
	private AudioCodec _decoder;
	public AudioStreamProvider6(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
	{
		string model = requestBuilder.GetModelName();
		// Resetting on every open keeps a reopened stream from reusing the previous decoder.
		_decoder = null;

		// These are plain substring checks, so any model name containing one of these four numbers
		// takes its codec from the device configuration, and its headers then only supply
		// payloads.
		if (model.Contains("6616") || model.Contains("2103") || model.Contains("2230") || model.Contains("2210"))
		{
			_decoder = requestBuilder.GetAudioCodecConfig();
		}

		return base.OpenStream(cancellationToken);
	}

	protected override void PlaybackLoop(System.Threading.CancellationToken cancellationToken)
	{
		// The accumulator is created and subscribed before parsing starts, because the handler
		// pushes into it as soon as the first packet arrives.
		SoundAccumulator = new SoundFrameSource(memoryManager);
		SoundAccumulator.FrameReceived += base.PushSecondaryFrame;

		var customSessionHeader = new HeaderChannel();
		((IParser)customSessionHeader).InitializeParameters(frameSource);

		customSessionHeader.PacketHandler += OnCustomHeaderReceived;
		customSessionHeader.ProcessPackets<AudioCodecHeader>(cancellationToken);
	}

	protected override TransportPattern CreateRtpParser()
	{
		return new ActiPacketReader(_videoRequestHttpHeader.ResponseStream, null);
	}

	protected void OnCustomHeaderReceived(CustomHeaderBase header, ByteDataChunk dataChunk)
	{
		var ch = header as AudioCodecHeader;

		// The decoder is chosen only once, so later headers neither change the format nor get
		// logged.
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
				// All four PCM variants share one decoder type and are decoded as little-endian.
				_decoder = new PcmSoundFormat(ch.SampleRate, ch.BitsPerSample, ch.ChannelsNumber, GBitOrder.LittleEndian);
			}
			else if (ch.CodecType == DLink_NIPCA_AudioCodecType.MU_LAW)
			{
				_decoder = new G711UCodec(ch.SampleRate, ch.ChannelsNumber);
			}
			else if (ch.CodecType == DLink_NIPCA_AudioCodecType.G726)
			{
				// G726 ignores the header's rate and channels and always uses 8000, big-endian bit
				// order and the 32000-byte limit.
				_decoder = new G726Codec(MaxSoundFrameSize, GBitOrder.BigEndian, 8000);
			}
			else if (ch.CodecType == DLink_NIPCA_AudioCodecType.AAC)
			{
				_decoder = new AacSoundFormat(AACProfile.LC, ch.SampleRate, ch.BitsPerSample, AacChannelsNumber, 0);
			}
			else if (ch.CodecType == DLink_NIPCA_AudioCodecType.A_LAW || ch.CodecType == DLink_NIPCA_AudioCodecType.A_LAW_2)
			{
				_decoder = new G711ACodec(ch.SampleRate, ch.ChannelsNumber);
			}
			else
			{
				// An unrecognised codec type throws, and the packet is not pushed.
				throw new ConnectionException("Неизветсный аудиокодек E2FD9BA2-BF58-46F9-A98B-69BCEA1BE21B");
			}
		}

		// The check also applies to an AAC decoder taken from the device configuration. For
		// example, a chunk at offset 100 with length 300 is pushed as offset 107 with length 293.
		if (_decoder is AacSoundFormat)
		{
			// (http://en.wikipedia.org/wiki/Advanced_Audio_Coding#Audio_Data_Transport_Stream_.28ADTS.29)
			// Согласно спецификации у AAC фрейма есть 7 байт заголовок.
			var newdataChunk = new ByteDataChunk(dataChunk.Buffer, dataChunk.BeginOffset + AdtsHeaderSize, dataChunk.Length - AdtsHeaderSize);
			SoundAccumulator.PushPayload(newdataChunk.Buffer, newdataChunk.BeginOffset, newdataChunk.Length, _decoder);
		}
		else
		{
			SoundAccumulator.PushPayload(dataChunk.Buffer, dataChunk.BeginOffset, dataChunk.Length, _decoder);
		}
	}

	protected override string BuildStreamUrl(string streamUrl)
	{
		// An empty profile list throws ConnectionException, and otherwise the URL of the first
		// audio profile is used.
		var audioProfiles = requestBuilder.ParseProfiles(streamUrl, DLink_NIPCA_ProfileType.Audio);

		if (audioProfiles.Count == 0)
		{
			throw new ConnectionException("На камере не удалось обнаружить ни одного аудио профиля BDD83939-CB3E-4CBC-8636-7851DB8E619B");
		}

		return audioProfiles.First().Url;
	}
}
