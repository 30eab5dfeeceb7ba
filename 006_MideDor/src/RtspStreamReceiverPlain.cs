/*
 * Runs an RTSP-then-RTP flow with an RtspSessionSettingsPlain as the parser. Replies that pass the
 * base class checks are fed to the parser, which records channel numbers and payload types.
 * StartReception then builds an RtpChannel3 for each enabled stream and starts one RtpStreamRunner
 * over the data and control streams. Video uses the HEImages start codes, and no parameter or
 * configuration bytes are pushed before reception begins.
 */
using Gardalor.Config;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System;
using System.Collections.Generic;

public class RtspStreamReceiverPlain : RtspClientBase2
{
    public RtspStreamReceiverPlain(string login, string password, NetworkStreamType streamType, string camIP, int camPort, string streamUrl, bool useRtspAndTrace,
        bool getImageFromMetadataFrames, bool traceStream, bool traceExceptOnly, bool traceRTSPExchange, bool disableFrameIndexSkip, bool filterVideoFramesWithInvalidSize) :
        base(login, password, streamType, camIP, camPort, streamUrl, useRtspAndTrace, filterVideoFramesWithInvalidSize)
    {
        // The parser is set up after the base constructor has run, which is also why Path can be
        // read when StreamUrl is built below.
        _streamReader = new RtspSessionSettingsPlain();
        // Tracing is always on here; the trace arguments only set stream tracing and protocol
        // debug.
        _streamReader.TraceEnabled = true;
        _streamReader.Login = login;
        _streamReader.Password = password;

        _streamReader.StreamType = streamType;

        _streamReader.UseMetadataToDetectImages = getImageFromMetadataFrames;

        _streamReader.TraceStreamEnabled = traceStream;
        _streamReader.TraceStreamExceptOnlyWhenError = traceExceptOnly;

        // Authentication is reset to the default RtspAuthentication value, not derived from login
        // and password.
        _streamReader.Authentication = default(RtspAuthentication);

        _streamReader.IsProtocolDebug = traceRTSPExchange;

        _streamReader.DisableFrameIndexSkip = disableFrameIndexSkip;

        _streamReader.StreamUrl = string.Format("rtsp://{0}:{1}{2}", camIP, camPort, Path);
    }

    protected override bool processOptionsResponse(string responseData)
    {
        // OPTIONS needs nothing from the parser, so only the base result decides.
        if (!base.processOptionsResponse(responseData)) return false;

        return true;
    }

    protected override bool processDescribeResponse(string responseData)
    {
        if (!base.processDescribeResponse(responseData)) return false;

        return _streamReader._SetupDataTransport(responseData, true);
    }

    protected override bool processSetupResponse(string responseData)
    {
        // A failed base check returns false before the parser sees the SETUP reply; otherwise the
        // result of _PlayDataTransport is returned.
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
        var tasks = new List<RtpChannel3>();

        if (_streamReader.StreamType == NetworkStreamType.VideoAndAudio || _streamReader.StreamType == NetworkStreamType.VideoOnly ||
            _streamReader.StreamType == NetworkStreamType.VideoaAndAudioAndMetadata || _streamReader.StreamType == NetworkStreamType.VideoAndMetadata)
        {
            // add video task
            var videoTask = new RtpChannel3(Convert.ToByte(_streamReader.VideoDataChannel), Convert.ToByte(_streamReader.VideoControlChannel), 
                _streamReader.VideoRTPPayload, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.HEImages), false, videoFrameCallback, imageFoundCallback);

            tasks.Add(videoTask);
        }

        if (_streamReader.StreamType == NetworkStreamType.VideoAndAudio || _streamReader.StreamType == NetworkStreamType.AudioOnly || _streamReader.StreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // add audio task
            var audioTask = new RtpChannel3(Convert.ToByte(_streamReader.AudioDataChannel), Convert.ToByte(_streamReader.AudioControlChannel),
                _streamReader.AudioRTPPayload, null, false, audioFrameCallback, imageFoundCallback);

            tasks.Add(audioTask);
        }

        // Metadata needs VideoAndMetadata or VideoaAndAudioAndMetadata, so a metadata channel is
        // never built without a video channel.
        if (_streamReader.StreamType == NetworkStreamType.VideoAndMetadata || _streamReader.StreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // and metadata task
            var metadataTask = new RtpChannel3(Convert.ToByte(_streamReader.MetaDataChannel), Convert.ToByte(_streamReader.MetaDataControlChannel), 
                _streamReader.MetaDataPayload, null, false, metadataCallback, imageFoundCallback);

            tasks.Add(metadataTask);
        }

        // No channel means the stream type matched none of the branches, which throws instead of
        // starting a runner.
        if (tasks.Count > 0)
        {
            var receptionThread = new RtpStreamRunner(_dataStream.GetStream(), _controlStream.GetStream(), tasks, _streamReader);
            receptionThread.StartReception();
        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
