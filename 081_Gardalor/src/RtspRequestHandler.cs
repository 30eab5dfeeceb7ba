/*
 * Handles the RTSP requests of one client connection and builds the reply for each, together with
 * a result code and an action for the caller to perform. HandleRequest records the CSeq and
 * dispatches on the command type, while exceptions from authorization or malformed requests become
 * 401, 400 or unsupported-transport replies. State is kept across calls: SETUP fixes a local
 * session number and stores each configured track, PLAY checks that number, reads the frame
 * session and returns a stream reader for the tracks, and PAUSE and GET_PARAMETER share the paused
 * flag and a keep-alive counter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer.Rtsp.Exceptions;
using Gardalor.ClientServer.Rtsp.Requests;
using Gardalor.ClientServer.Rtsp.Responses;
using Action = Gardalor.ClientServer.Rtsp.Responses.Action;

internal class RtspRequestHandler
{
    /// <summary>
    /// Identifies this handler to the frame reader in DESCRIBE and PLAY, and stays fixed for the
    /// handler's lifetime.
    /// </summary>
    private readonly Guid _sessionId = Guid.NewGuid();

    /// <summary>
    /// Tracks configured by SETUP, at most one per track name, in the order PLAY reports them.
    /// </summary>
    private readonly List<ConfiguredMediaTrack> _sessionsContexts = new List<ConfiguredMediaTrack>();

    private readonly IBytesMemoryManager _connection;
    private readonly IFrameReader _frameReader;
    private readonly IVideoFragmentProvider _fragmentProvider;
    private readonly bool _logExsceptionInNormalMode;
    private readonly RtspAuthorizer _authorizer;
    private readonly IChannelRepository _channelRepository;
    /// <summary>
    /// The CSeq of the latest request, echoed in error replies; null until the first request has
    /// been parsed.
    /// </summary>
    private int? _lastCSeq;
    /// <summary>
    /// Session number returned by SETUP and required by PLAY; generated once, on the first SETUP.
    /// </summary>
    private int? _localSessionId;
    /// <summary>
    /// The frame session from the last PLAY; null before any PLAY, and its IsPaused flag is set by
    /// PAUSE.
    /// </summary>
    private EventFrame _session;
    /// <summary>
    /// Keep-alive requests counted while there is no session or it is paused; PLAY resets it.
    /// </summary>
    private int _playCount;

    public RtspRequestHandler(
        IBytesMemoryManager connection,
        IFrameReader frameReader,
        IVideoFragmentProvider fragmentProvider,
        RtspAuthorizer authorizer,
        IChannelRepository channelRepository,
        bool logException)
    {
        _connection = connection;
        _frameReader = frameReader;
        _authorizer = authorizer;
        _channelRepository = channelRepository;
        _fragmentProvider = fragmentProvider;
        _logExsceptionInNormalMode = logException;
    }

    public HandlingResponse HandleRequest(string request, DateTime? lastSeekTime, Guid? channelId)
    {
        // Authorization and command-type parsing run outside the try block, so their exceptions
        // are not turned into RTSP error replies.
        AuthInfo authData = AuthorizationParser.ParseAuthorization(request);

        CommandTypes commandType = CommandTypeParser.GetCommandType(request);

        try
        {
            int cSeq = ParseCSeq(request);
            // Stored before dispatch so that error replies carry this request's CSeq; if parsing
            // fails with a caught exception, the previous value is used, or 0 when there is none.
            _lastCSeq = cSeq;

            switch (commandType)
            {
                case CommandTypes.GetParameter:
                    return GetParameter(request, authData);
                case CommandTypes.Options:
                    return ProcessOptions(request);
                case CommandTypes.Describe:
                    return ProcessDescribe(request, authData);
                case CommandTypes.Setup:
                    return ProcessSetup(request, authData);
                case CommandTypes.Play:
                    return Play(request, authData, lastSeekTime, channelId);
                case CommandTypes.Pause:
                    return ProcessPause(request, authData);
                case CommandTypes.Teardown:
                    return ProcessTerdown(request, authData);
                default:
                    return ProcessUnknownMessage(request);
            }
        }
        catch (RtspAuthorizationException)
        {
            // The client gets a 401 and the caller is told it is unauthorized, while bad requests
            // and generic errors are answered but still report Ok.
            return new HandlingResponse(new UnauthorizedResponse(_lastCSeq.GetValueOrDefault()), HandlingResult.ClientUnauthorized, Action.None);
        }
        catch (RtspBadRequestException ex)
        {
            Logger.Error(ex, string.Empty);
            return new HandlingResponse(new BadRequestResponse(_lastCSeq.GetValueOrDefault()), HandlingResult.Ok, Action.None);
        }
        catch (RtspGenericException ex)
        {
            Logger.Error(ex, string.Empty);
            return new HandlingResponse(new UnsupportedTransportResponse(_lastCSeq.GetValueOrDefault()), HandlingResult.Ok, Action.None);
        }
    }

    private int ParseCSeq(string request)
    {
        int cSeq = RtspRequest.ParseCSeq(request);
        // On the first request _lastCSeq is null, so the expected value is null and no warning is
        // logged. With a last CSeq of 3 and a received 5, a warning is logged but 5 is still
        // accepted and becomes the new last value.
        int? expectedCSeq = _lastCSeq + 1;

        if (_lastCSeq.HasValue && cSeq != expectedCSeq)
        {
            Logger.Warn($"Unexpected CSeq: expected - {expectedCSeq}, received - {cSeq}");
        }

        return cSeq;
    }

    private HandlingResponse ProcessUnknownMessage(string request)
    {
        // Only the request line is logged, not the headers; a null request gives a null line.
        string requestLine = request?.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)[0];
        Logger.Warn("Received unsupported command:" + "\r\n" + requestLine);

        // An unknown command is answered as a keep-alive instead of with an error.
        return new HandlingResponse(
            KeepAliveRequest.Parse(request).CreateResponse(),
            HandlingResult.Ok,
            Action.None);
    }

    private HandlingResponse ProcessOptions(string request)
    {
        OptionsRequest optionsRequest = OptionsRequest.Parse(request);
        // Parsed without credentials and never authorized, because only the archive-mode flag is
        // needed to choose the reply.
        RtspRequestParams requestParams = RtspRequestParams.Parse(optionsRequest.Url, null);
        return new HandlingResponse(optionsRequest.CreateResponse(requestParams.IsArchiveMode), HandlingResult.Ok, Action.None);
    }

    private HandlingResponse ProcessDescribe(string request, AuthInfo authData)
    {
        DescribeRequest describeRequest = DescribeRequest.Parse(request);
        RtspRequestParams cParam = RtspRequestParams.Parse(describeRequest.Url, authData);
        RequestRights(cParam);

        _authorizer.Authorize(cParam, authData);

        // The source is only used to build the description and is disposed as soon as the reply
        // exists.
        using (RtspSource source = _frameReader.ReadFrameInfo(_connection, cParam, _sessionId))
        {
            // Archive URLs get their tokens from the fragment provider for the channel; live URLs
            // use a live frame source.
            IAccessTokenProvider describeInformation = cParam.IsArchiveMode
                ? new ArchiveAccessTokenSource(cParam.ChannelId, _fragmentProvider)
                : (IAccessTokenProvider)new LiveFrameSource();

            return new HandlingResponse(
                describeRequest.CreateResponse(describeRequest.Url, source.CurrentState, describeInformation, _logExsceptionInNormalMode),
                HandlingResult.Ok,
                Action.None);
        }
    }

    private HandlingResponse ProcessSetup(string request, AuthInfo authData)
    {
        SetupCommand setupCommand = SetupCommand.ParseSetupCommand(request);
        RtspRequestParams cParam = RtspRequestParams.Parse(setupCommand.BaseUrl, authData);
        RequestRights(cParam);
        _authorizer.Authorize(cParam, authData);
        MediaTrack track = ChannelStreamInfo.Create(cParam, _channelRepository).Tracks.FirstOrDefault(t => t.TrackName == setupCommand.Track)
                           ?? throw new RtspException("Can't parse Setup command: Track not found.");
        // One number is shared by every SETUP on this connection; it is seeded from a new Guid's
        // hash so that handlers created together get different numbers.
        if (_localSessionId == null)
        {
            var random = new Random(Guid.NewGuid().GetHashCode());
            _localSessionId = random.Next();
        }

        var currentCtx = new ConfiguredMediaTrack(track, setupCommand.RtpChannel, setupCommand.RtcpChannel);
        // A repeated SETUP for the same track replaces its earlier entry, which moves the track to
        // the end of the list.
        ConfiguredMediaTrack oldCtx = _sessionsContexts.Find(ctx => ctx.Track.TrackName == setupCommand.Track);
        if (oldCtx != null)
        {
            _sessionsContexts.Remove(oldCtx);
        }
        _sessionsContexts.Add(currentCtx);

        return new HandlingResponse(
            setupCommand.CreateSetupRequest(_localSessionId.Value, setupCommand.RtpChannel, setupCommand.RtcpChannel),
            HandlingResult.Ok,
            Action.None);
    }

    private HandlingResponse GetParameter(string request, AuthInfo authData)
    {
        GetParameterRequest getParameterRequest = GetParameterRequest.Parse(request);
        RtspRequestParams cParams = RtspRequestParams.Parse(getParameterRequest.Url, authData);
        RequestRights(cParams);
        _authorizer.Authorize(cParams, authData);

        NameValueCollection nameValueCollection = ParameterReader.ReadParameters(_session, getParameterRequest.Headers);

        ParameterResponse answer = getParameterRequest.CreateResponse(nameValueCollection);

        Action action = Action.None;
        // Counting happens only while nothing is playing. The check comes before the increment, so
        // from zero ten calls pass, the eleventh raises the count to 11, and the twelfth without
        // an intervening PLAY ends the session.
        if (_session == null || _session.IsPaused)
        {
            if (_playCount > 10)
            {
                return new HandlingResponse(answer, HandlingResult.Ok, Action.TerminateSession, null, cParams.ChannelId, _session?.StartTime);
            }

            _playCount += 1;
        }

        return new HandlingResponse(answer, HandlingResult.Ok, action);
    }

    private HandlingResponse Play(string request, AuthInfo authData, DateTime? lastSeekTime, Guid? channelId)
    {
        PlayRequest playRequest = PlayRequest.Parse(request, _fragmentProvider);

        // Reset before authorization, so even a PLAY that later fails restarts the keep-alive
        // count.
        ResetPlayCount();

        RtspRequestParams clientParams = RtspRequestParams.Parse(playRequest.Url, authData);
        RequestRights(clientParams);
        _authorizer.Authorize(clientParams, authData);

        // PLAY is only accepted after a SETUP on this connection has issued the same session
        // number.
        if (!_localSessionId.HasValue || _localSessionId.Value != playRequest.SessionId)
        {
            throw new RtspException("Can't parse Play command: Incorrect Session.");
        }

        // A seek time from the caller is used only when it belongs to the same channel as the
        // requested URL.
        if (lastSeekTime.HasValue && clientParams.ChannelId == channelId)
        {
            clientParams.StartTime = lastSeekTime - TimeSpan.FromSeconds(5);//-5 сек на подстраховку
        }

        EventFrame sessionInfo =
            _frameReader.ReadFrame(_connection, clientParams, _sessionId, _session?.TimeoutClock, _session?.TimeoutType);
        if (_session == null || !ReferenceEquals(_session, sessionInfo))
        {
            _session = sessionInfo;
        }

        // The track list and the RTP-Info entries follow the order of _sessionsContexts.
        List<MediaTrack> tracks = _sessionsContexts.Select(configured => configured.Track).ToList();
        IBinaryStreamReader rtpChannelConfiguration = _frameReader.ParseFrames(
            _session, new ReadOnlyCollection<ConfiguredMediaTrack>(_sessionsContexts), _connection);
        var infos = new List<PlayResponse.RtpInfoEntry>();

        foreach (MediaTrack track in tracks)
        {
            // Each track gets its own SSRC and initial sequence number from the stream reader,
            // which is also returned to the caller for sending.
            uint videoSsrc = rtpChannelConfiguration.ReadFrameFlagsFromStream(track);
            ushort initSequence = rtpChannelConfiguration.GetVideoSequence(track);
            PlayResponse.RtpInfoEntry info = new PlayResponse.RtpInfoEntry(track, videoSsrc, initSequence);
            infos.Add(info);
        }

        // The reported range starts at the session's start time, which may include the five-second
        // seek offset.
        DateTime? position = _session.StartTime;
        PlayResponse rtpInfo = playRequest.CreateResponse(infos, position);

        WindowsEventLogger.Log("RTSP", Array.Empty<string>());

        return new HandlingResponse(rtpInfo, HandlingResult.Ok, Action.None, rtpChannelConfiguration);
    }

    private void ResetPlayCount()
    {
        _playCount = 0;
    }

    private HandlingResponse ProcessPause(string request, AuthInfo authData)
    {
        PauseRequest pauseRequest = PauseRequest.Parse(request);
        RtspRequestParams clientParams = RtspRequestParams.Parse(pauseRequest.Url, authData);
        // Pausing is allowed only in archive mode; for live video the thrown exception is caught
        // in HandleRequest and answered with 400, before any rights check.
        if (!clientParams.IsArchiveMode)
        {
            throw new RtspBadRequestException("Impossible to execute \"PAUSE\" while streaming real time video");
        }

        RequestRights(clientParams);
        _authorizer.Authorize(clientParams, authData);

        OkResponse response = pauseRequest.CreateResponse();
        if (_session != null)
        {
            // Setting the paused flag makes later GET_PARAMETER calls count towards the
            // termination limit; without a session the reply is still Ok.
            _session.IsPaused = true;
        }

        return new HandlingResponse(response, HandlingResult.Ok, Action.StopFramesSending);
    }

    private HandlingResponse ProcessTerdown(string request, AuthInfo authData)
    {
        TeardownRequest teardownRequest = TeardownRequest.ParseUrlRequest(request);

        // Unlike the other commands, teardown authorizes without checking channel accessibility,
        // so a disabled channel's session can still be closed.
        RtspRequestParams clientParams = RtspRequestParams.Parse(teardownRequest.Url, authData);
        _authorizer.Authorize(clientParams, authData);

        return new HandlingResponse(teardownRequest.CreateRequestMessage(), HandlingResult.Ok, Action.TerminateSession);
    }

    private void RequestRights(RtspRequestParams clientParams)
    {
        // A channel number, when the URL has one, takes precedence over the channel id for the
        // accessibility check.
        if (clientParams.ChannelNum != null ? !_channelRepository.IsChannelAccessible(clientParams.ChannelNum.Value) : !_channelRepository.IsChannelAccessible(clientParams.ChannelId))
        {
            throw new RtspBadRequestException("Channel is disabled or channel id is incorrect");
        }
    }
}
