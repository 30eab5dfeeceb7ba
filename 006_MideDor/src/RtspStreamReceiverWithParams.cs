/*
 * Drives an RTSP exchange through RtspClientBase2 with an RtspSdpParser2 as the parser, then
 * starts RTP reception. Each process*Response override lets the base class reject a reply first,
 * and only accepted replies reach the parser. The parser supplies the channel numbers, payload
 * types and ConfigBytes read later, so StartReception must follow the exchange. StartReception
 * collects one RtpChannel3 per enabled stream and runs them together in one RtpStreamRunner. Video
 * uses the HEImages start codes, and the configuration bytes reach the video callback only when
 * they pass a null and length check.
 */
using Gardalor.Config;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System;
using System.Collections.Generic;

public class RtspStreamReceiverWithParams : RtspClientBase2
{
    public RtspStreamReceiverWithParams(string login, string password, NetworkStreamType streamType, string camIP, int camPort, string streamUrl, bool useRtspAndTrace,
        bool getImageFromMetadataFrames, bool traceStream, bool traceExceptOnly, bool traceRTSPExchange, bool disableFrameIndexSkip, bool filterVideoFramesWithInvalidSize) :
        base(login, password, streamType, camIP, camPort, streamUrl, useRtspAndTrace, filterVideoFramesWithInvalidSize)
    {
        // Created after the base constructor, so the settings below and the later casts to
        // RtspSdpParser2 rely on this instance staying in _streamReader.
        _streamReader = new RtspSdpParser2();

        // Tracing is forced on; the passed flags only control stream tracing and protocol debug.
        _streamReader.TraceEnabled = true;
        _streamReader.Login = login;
        _streamReader.Password = password;

        _streamReader.StreamType = streamType;

        _streamReader.UseMetadataToDetectImages = getImageFromMetadataFrames;

        _streamReader.TraceStreamEnabled = traceStream;
        _streamReader.TraceStreamExceptOnlyWhenError = traceExceptOnly;

        _streamReader.DisableFrameIndexSkip = disableFrameIndexSkip;

        _streamReader.Authentication = default(RtspAuthentication);

        _streamReader.IsProtocolDebug = traceRTSPExchange;

        // Path is inserted right after the port with no separator, so a leading slash has to come
        // from Path.
        _streamReader.StreamUrl = string.Format("rtsp://{0}:{1}{2}", camIP, camPort, Path);
    }

    protected override bool processOptionsResponse(string responseData)
    {
        if (!base.processOptionsResponse(responseData)) return false;

        return true;
    }

    protected override bool processDescribeResponse(string responseData)
    {
        if (!base.processDescribeResponse(responseData)) return false;

        // The DESCRIBE reply reaches _SetupDataTransport only if the base accepted it; a base
        // rejection returns false.
        return _streamReader._SetupDataTransport(responseData, true);
    }

    protected override bool processSetupResponse(string responseData)
    {
        if (!base.processSetupResponse(responseData)) return false;

        return _streamReader._PlayDataTransport(responseData, true);
    }

    protected override bool processPlayResponse(string responseData)
    {
        if (!base.processPlayResponse(responseData)) return false;

        // The PLAY reply is parsed by _ParseRTPPlay, and its result is what the exchange sees.
        return _streamReader._ParseRTPPlay(responseData, true);
    }

    protected override bool processGetParameterResponse(string responseData)
    {
        if (!base.processGetParameterResponse(responseData)) return false;

        return _streamReader._ParseGetParameter(responseData, true);
    }

    public override void StartReception(Action<byte[], bool> videoFrameCallback, Action<byte[], bool> audioFrameCallback, Action<byte[], bool> metadataCallback, Action<byte[]> imageFoundCallback)
    {
        var tasks = new List<RtpChannel3>();

        if (_streamReader.StreamType == NetworkStreamType.VideoAndAudio || _streamReader.StreamType == NetworkStreamType.VideoOnly ||
            _streamReader.StreamType == NetworkStreamType.VideoaAndAudioAndMetadata || _streamReader.StreamType == NetworkStreamType.VideoAndMetadata)
        {
            // add video task
            var videoTask = new RtpChannel3(Convert.ToByte(_streamReader.VideoDataChannel), Convert.ToByte(_streamReader.VideoControlChannel),
                _streamReader.VideoRTPPayload, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.HEImages), false, videoFrameCallback, imageFoundCallback);

            tasks.Add(videoTask);

            // ConfigBytes is pushed with the flag set before the runner starts, but only when it
            // is non-null and longer than 4 bytes: a 4-byte array is skipped, a 5-byte one is
            // sent.
            if (((RtspSdpParser2)_streamReader).ConfigBytes != null && ((RtspSdpParser2)_streamReader).ConfigBytes.Length > 4)
                videoFrameCallback(((RtspSdpParser2)_streamReader).ConfigBytes, true);
        }

        if (_streamReader.StreamType == NetworkStreamType.VideoAndAudio || _streamReader.StreamType == NetworkStreamType.AudioOnly || _streamReader.StreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // add audio task
            var audioTask = new RtpChannel3(Convert.ToByte(_streamReader.AudioDataChannel), Convert.ToByte(_streamReader.AudioControlChannel),
                _streamReader.AudioRTPPayload, null, false, audioFrameCallback, imageFoundCallback);

            tasks.Add(audioTask);
        }

        // Metadata is only enabled together with video, for VideoAndMetadata and
        // VideoaAndAudioAndMetadata.
        if (_streamReader.StreamType == NetworkStreamType.VideoAndMetadata || _streamReader.StreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // and metadata task
            var metadataTask = new RtpChannel3(Convert.ToByte(_streamReader.MetaDataChannel), Convert.ToByte(_streamReader.MetaDataControlChannel),
                _streamReader.MetaDataPayload, null, false, metadataCallback, imageFoundCallback);

            tasks.Add(metadataTask);
        }

        // Zero channels throws an ApplicationException; otherwise one runner reads the data and
        // control streams for all channels.
        if (tasks.Count > 0)
        {
            var receptionThread = new RtpStreamRunner(_dataStream.GetStream(), _controlStream.GetStream(), tasks, _streamReader);
            receptionThread.StartReception();
        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
