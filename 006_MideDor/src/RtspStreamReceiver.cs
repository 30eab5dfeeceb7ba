/*
 * Ties an RtspClientBase2 RTSP exchange to an RtspResponseParser3 and then starts RTP reception.
 * The constructor copies credentials, stream type and trace switches into the parser. Each
 * process*Response override lets the base class vet a reply before the parser reads it.
 * StartReception reads the channel numbers, payload types and SPS/PPS bytes those replies filled
 * in, so it must run after the exchange. It hands one RtpChannel3 per enabled stream to a single
 * RtpStreamRunner.
 */
using Gardalor.Config;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System;
using System.Collections.Generic;

public class RtspStreamReceiver : RtspClientBase2
{
    public RtspStreamReceiver(string login, string password, NetworkStreamType streamType, string camIP, int camPort, string streamUrl, bool useRtspAndTrace,
        bool getImageFromMetadataFrames, bool traceStream, bool traceExceptOnly, bool traceRTSPExchange, bool disableFrameIndexSkip, bool filterVideoFramesWithInvalidSize) :
        base(login, password, streamType, camIP, camPort, streamUrl, useRtspAndTrace, filterVideoFramesWithInvalidSize)
    {
        _streamReader = new RtspResponseParser3();

        // Tracing is forced on whatever flags are passed; those flags only drive stream tracing
        // and protocol debug below.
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

        // Path comes from the base class and follows the port with no separator, so any leading
        // slash must be part of Path.
        _streamReader.StreamUrl = string.Format("rtsp://{0}:{1}{2}", camIP, camPort, Path);
    }

    protected override bool processOptionsResponse(string responseData)
    {
        if (!base.processOptionsResponse(responseData)) return false;

        return true;
    }

    protected override bool processDescribeResponse(string responseData)
    {
        // The base check runs first and a failure returns false without touching the parser; the
        // DESCRIBE reply then goes to _SetupDataTransport.
        if (!base.processDescribeResponse(responseData)) return false;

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

        return _streamReader._ParseRTPPlay(responseData, true);
    }

    protected override bool processGetParameterResponse(string responseData)
    {
        if (!base.processGetParameterResponse(responseData)) return false;

        return _streamReader._ParseGetParameter(responseData, true);
    }

    public override void StartReception(Action<byte[], bool> videoFrameCallback, Action<byte[], bool> audioFrameCallback, Action<byte[], bool> metadataCallback, Action<byte[]> imageFoundCallback)
    {
        // Video is enabled for four stream types, audio for three and metadata for two, so
        // AudioOnly yields only an audio channel; Convert.ToByte throws if a channel number does
        // not fit in a byte.
        var tasks = new List<RtpChannel3>();

        if (_streamReader.StreamType == NetworkStreamType.VideoAndAudio || _streamReader.StreamType == NetworkStreamType.VideoOnly ||
            _streamReader.StreamType == NetworkStreamType.VideoaAndAudioAndMetadata || _streamReader.StreamType == NetworkStreamType.VideoAndMetadata)
        {
            // add video task
            var videoTask = new RtpChannel3(Convert.ToByte(_streamReader.VideoDataChannel), Convert.ToByte(_streamReader.VideoControlChannel),
                _streamReader.VideoRTPPayload, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264), false, videoFrameCallback, imageFoundCallback);

            tasks.Add(videoTask);

            // SPS then PPS go out through the video callback with the flag set before the runner
            // starts, so the consumer sees them ahead of any frame; the cast throws if
            // _streamReader no longer holds an RtspResponseParser3.
            videoFrameCallback(((RtspResponseParser3)_streamReader).SpropSpsBytes, true);
            videoFrameCallback(((RtspResponseParser3)_streamReader).SpropPpsBytes, true);
        }

        if (_streamReader.StreamType == NetworkStreamType.VideoAndAudio || _streamReader.StreamType == NetworkStreamType.AudioOnly || _streamReader.StreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // add audio task
            var audioTask = new RtpChannel3(Convert.ToByte(_streamReader.AudioDataChannel), Convert.ToByte(_streamReader.AudioControlChannel),
                _streamReader.AudioRTPPayload, null, false, audioFrameCallback, imageFoundCallback);

            tasks.Add(audioTask);
        }

        if (_streamReader.StreamType == NetworkStreamType.VideoAndMetadata || _streamReader.StreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // and metadata task
            var metadataTask = new RtpChannel3(Convert.ToByte(_streamReader.MetaDataChannel), Convert.ToByte(_streamReader.MetaDataControlChannel),
                _streamReader.MetaDataPayload, null, false, metadataCallback, imageFoundCallback);

            tasks.Add(metadataTask);
        }

        // An empty list means the stream type matched no branch, which is reported as an
        // ApplicationException rather than starting a runner.
        if (tasks.Count > 0)
        {
            var receptionThread = new RtpStreamRunner(_dataStream.GetStream(), _controlStream.GetStream(), tasks, _streamReader);
            receptionThread.StartReception();
        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
