/*
 * Receives RTP video and audio interleaved in the body of an HTTP GET response. OpenStream sends
 * the request to ContentBase with the stream's timeout, adding Basic authorization when
 * credentials are present. It keeps the response stream and fills rtspSettings with channel 0 for
 * video RTP and RTCP, TCP when sound is on and UDP otherwise. PlaybackLoop needs those settings:
 * it creates the video decoder and the audio dispatcher, builds one RtpChannel per enabled medium,
 * then resolves an RtspSession and runs it with the token. CreateRtpParser hands the response
 * stream and _rtp_channels to the RTP parser, and that list is null until PlaybackLoop builds it.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Basic.Device.CameraService;
using Basic.Data;
using Basic.Protocols.RtspRtp.Rtsp;
using System.Threading;

/// <summary>
/// A base RTSP/RTP sub stream received over an HTTP connection
/// </summary>
public abstract class RtspOverHttpSubStreamBase : CameraStreamBase
{
    protected HttpWebRequest httpRequest;
    protected HttpWebResponse httpResponse;
    protected Stream responseStream;
    protected Stream auxStream;

    private VideoStreamDecoder _video_source;
    private AudioFrameDispatcher _sound_source;
    protected RtspMediaStreamInfoBase rtspSettings;

    /// <summary>
    /// This value is used for both the connect and the read/write timeout.
    /// </summary>
    private int _timeoutMs;

    private List<RtpChannel> _rtp_channels;
	private readonly VideoCodec2 _frame_info = new RawVideoCodec();

    /// <summary>
    /// Sets the HTTP timeout, tripled for a low priority stream
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public RtspOverHttpSubStreamBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        this._timeoutMs = 15000;

        if (this.IsLowPriority())
        {
            // For example, 15000 times 3 gives a 45000 ms timeout for a low-priority stream.
            this._timeoutMs *= 3;
        }
    }
	
    /// <inheritdoc />
    protected override bool OpenStream(CancellationToken b)
	{
        this.httpRequest = (HttpWebRequest)WebRequest.Create(this.ContentBase);
		this.httpRequest.Method = "GET";
		this.httpRequest.UserAgent = ClientInfo.UserAgent;
		this.httpRequest.Timeout = this._timeoutMs;
		this.httpRequest.ReadWriteTimeout = this._timeoutMs;

		if (ClientInfo.IsProxyDisabled())
		{
			// A null Proxy makes HttpWebRequest connect directly instead of through the default
			// system proxy.
			this.httpRequest.Proxy = null;
		}

	    // The header is added when either the user name or the password is non-empty.
	    if (!string.IsNullOrEmpty(credentials.UserName) || !string.IsNullOrEmpty(credentials.Password))
	    {
	        string credentials = BasicAuthEncoder.EncodeBasic(credentials.UserName, credentials.Password);
	        this.httpRequest.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", credentials));
	    }

	    // GetResponse throws WebException on a timeout or an error status, so OpenStream then
	    // fails without a response stream.
	    this.httpResponse = (HttpWebResponse)this.httpRequest.GetResponse();
        this.responseStream = this.httpResponse.GetResponseStream();

        this.rtspSettings = new RtspSessionOptions();
        this.rtspSettings.OneShotStream = false;
        this.rtspSettings.ClientVideoSsrc = 96;
        // Convert.ToByte parses these strings in PlaybackLoop, so both video RTP and video RTCP
        // use channel 0.
        this.rtspSettings.ClientVideoRtpDataPortOrTcpChannel = "0";
        this.rtspSettings.ClientVideoRtcpPortOrTcpChannel = "0";
        
        // With sound on, both media use TCP and the sound SSRC is set. With sound off, both use
        // UDP, and the sound SSRC and sound channels are not set here.
        if (conParams.IsSoundOn)
        {
            this.rtspSettings.ClientVideoProtoType = NetworkStreamType.RtpRtcpTcp;
            this.rtspSettings.ClientSoundProtoType = NetworkStreamType.RtpRtcpTcp;
            this.rtspSettings.ClientSoundSsrc = 99;
        }
        else
        {
            this.rtspSettings.ClientVideoProtoType = NetworkStreamType.RtpRtcpUdp;
            this.rtspSettings.ClientSoundProtoType = NetworkStreamType.RtpRtcpUdp;
        }

		return true;
	}
    /// <inheritdoc />
    protected override void ClearSources()
	{
		// Abort stops any blocking read on the response stream; httpRequest is null if OpenStream
		// never ran.
		if (httpRequest != null)
		{
			httpRequest.Abort();
		}
	}
	
	/// <inheritdoc/>
	protected override void PlaybackLoop(System.Threading.CancellationToken b)
	{
	    this._video_source = new VideoStreamDecoder(memoryManager);
        this._video_source.StreamingFrameReceived += this.OnVideoFrameReceived;
		
        this._sound_source = new AudioFrameDispatcher(memoryManager);
        this._sound_source.StreamingFrameReceived += this.OnSoundFrameReceived;

        this._rtp_channels = new List<RtpChannel>();

        // The video channel is created when the sound protocol is TCP or UDP, so both settings
        // from OpenStream produce it.
        if (this.rtspSettings.ClientSoundProtoType == NetworkStreamType.RtpRtcpTcp || this.rtspSettings.ClientSoundProtoType == NetworkStreamType.RtpRtcpUdp)
        {
            RtpChannel rtp_video_channel = new RtpChannel(Convert.ToByte(this.rtspSettings.ClientVideoRtpDataPortOrTcpChannel), Convert.ToByte(this.rtspSettings.ClientVideoRtcpPortOrTcpChannel), this.rtspSettings.ClientVideoSsrc, null, false, new ChunkCallback(this.ProcessVideoChunk), null);

            _rtp_channels.Add(rtp_video_channel);
        }

        // The sound channel is created only for TCP or UDP multicast. With settings from
        // OpenStream, that means only when sound is on, which gives two channels; sound off gives
        // only the video channel.
        if (this.rtspSettings.ClientSoundProtoType == NetworkStreamType.RtpRtcpTcp || this.rtspSettings.ClientSoundProtoType == NetworkStreamType.RtpRtcpUdpMulticast)
        {
            RtpChannel rtp_sound_channel = new RtpChannel(Convert.ToByte(this.rtspSettings.ClientSoundRtpDataPortOrTcpChannel), Convert.ToByte(this.rtspSettings.ClientSoundRtcpPortOrTcpChannel), this.rtspSettings.ClientSoundSsrc, null, false, new ChunkCallback(this.ProcessAudioChunk), null);

            _rtp_channels.Add(rtp_sound_channel);
        }

        // When rtspSettings comes from OpenStream, the video channel is always added, so the
        // exception below is reached only if the settings were changed to another protocol.
        if (_rtp_channels.Count > 0)
        {
            RtspSession h_providing_streams = ServiceLocator.Resolve<RtspSession>(this.rtspContext);
            ((IFrameSource)h_providing_streams).Run(b);
        }
        else
        {
            throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }

    /// <inheritdoc />
	protected override ParserParameters CreateRtpParser()
	{
        // The response stream is passed as both arguments. RTSP-level authentication is None, and
        // any credentials were sent in the HTTP request header.
        return new RtpParserParameters(this.responseStream, this.responseStream, null, this._rtp_channels, this.rtspSettings, AuthenticationType.None);
	}

    private void ProcessVideoChunk(ByteDataChunk b, bool c, double e)
	{
        // A null chunk flushes the decoder. Other chunks are submitted with the flag and the
        // shared _frame_info.
        if (b == null)
        {
            this._video_source.Flush(); 
        }
        else
        {
            this._video_source.Submit(b, c, this._frame_info);
        }
	}

    private void ProcessAudioChunk(ByteDataChunk b, bool c, double e)
    {
        // A null audio chunk is ignored, whereas a null video chunk triggers a flush.
        if (b == null)
            return;

        // A new G.726 codec is created for every chunk. Its bit order is GBitOrder.BE_MSB, while
        // MultipartSubStream uses BT_LSB.
        this._sound_source.PushPayload(b, new G726Codec(32000, GBitOrder.BE_MSB, 8000));

    }
}
