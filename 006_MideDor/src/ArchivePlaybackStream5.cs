/*
 * Plays back a list of archive files over two TCP connections. A command channel logs in and sends
 * Start, Pause, Locate, Continue and speed actions, while a media channel claims each file's
 * stream. Start must run first, since it creates both channels and sets up the first file;
 * AdvanceToNextFile then steps through the list and re-initialises playback for each file.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.RealTimeFrameProviding;
using ArchiveFileRecord = RemoteFileInfo;

internal class ArchivePlaybackStream5 : DvripSession
{
    public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Placeholders are {0} action, {1} and {2} local start and end, {3} file name, {4} numeric
    /// value and {5} session id already prefixed with 0x.
    /// </summary>
    private const string PlayBackFormat =
    "{{ \"Name\" : \"OPPlayBack\", " +
    "\"OPPlayBack\" : {{ \"Action\" : \"{0}\", " +
    "\"StartTime\" : \"{1}\", " +
    "\"EndTime\" : \"{2}\", " +
    "\"Parameter\" : {{ \"FileName\" : \"{3}\", " +
    "\"PlayMode\" : \"ByName\", " +
    "\"TransMode\" : \"TCP\", " +
    "\"Value\" : {4} " +
    "}} }}, " +
    "\"SessionID\" : \"{5}\" }}";

    public ArchivePlaybackStream5(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams, List<ArchiveFileRecord> archiveFiles)
        : base(conParams, new SubStreamParameters(StreamTypes.Undefined))
    {
        _archiveSubParams = archiveSubParams;
        _ArchiveFiles = archiveFiles;
    }

    public override void Start()
    {
        MainClient = CreateConnection();
        var stream = MainClient.GetStream();
        // The command reader gets session 0, while the media reader, created after Login, gets
        // SessionId.
        CommandChannel = new HeaderReader(stream, 0);
        Login();
        SendKeepAlive();

        MediaClient = CreateConnection();
        var networkStream = MediaClient.GetStream();
        _rtspCommunicator = new HeaderReader(networkStream, SessionId);
        InitFile(_archiveSubParams.StartTime.ToLocalTime());
    }

    public void AdvanceToNextFile()
    {
        _curPointer++;
        // Past the last file, EndOfArchiveException signals the end of playback.
        if (_curPointer >= _ArchiveFiles.Count) { throw new Basic.Exceptions.EndOfArchiveException("Нет фрагментов для воспроизведения"); }
        InitFile();
    }

    private void InitFile(DateTime actualBaseTime = default)
    {
        // Only the first file receives a requested time. Later files get default, which is never
        // later than their start, so they skip the Locate branch and play from their beginning.
        var currentFileName = _ArchiveFiles[_curPointer];
        var start = currentFileName.StartTime.ToLocalTime();
        var end = currentFileName.EndTime.ToLocalTime();
        var startString = start.ToString(TimeFormat);
        var endString = end.ToString(TimeFormat);

        SendAction(_rtspCommunicator, "Claim", 1424, startString, endString);
        SendAction((HeaderReader)CommandChannel, "Start", 1420, startString, endString);
        // Locate is sent only when the requested time lies strictly inside the file. For example,
        // a file from 10:00 to 10:15 and a request for 10:05 give Pause, Locate 10:05, Continue.
        if (actualBaseTime > start && actualBaseTime < end)
        {
            SendAction((HeaderReader)CommandChannel, "Pause", 1420, startString, endString);
            SendAction((HeaderReader)CommandChannel, "Locate", 1420, actualBaseTime.ToString(TimeFormat), endString);
            SendAction((HeaderReader)CommandChannel, "Continue", 1420, startString, endString);
        }
        if (_archiveSubParams.Speed != 1)
        {
            // Any speed other than 1 sends one action with value 1: a speed of 2 gives Fast, and
            // 0.5 gives Slow.
            var act = _archiveSubParams.Speed > 1 ? "Fast" : "Slow";
            var val = 1;
            SendAction((HeaderReader)CommandChannel, act, 1420, startString, endString, val);
        }
    }

    private void SendAction(HeaderReader communicator, string actName, int command, string start, string end, int val = 0)
    {
        var sessionId = "0x" + SessionId.ToString("X");
        var path = string.Format(PlayBackFormat, actName, start, end, _ArchiveFiles[_curPointer].FileName, val, sessionId);
        communicator.SendCommand(command, path);
        // Each reply is awaited under the command number plus one (1421 or 1425), which keeps
        // request and response paired.
        communicator.ReadAsciiResponse(command + 1);
    }

    private readonly ArchiveSubStreamParameters _archiveSubParams;
    private readonly List<ArchiveFileRecord> _ArchiveFiles;
    private int _curPointer;
    private HeaderReader _rtspCommunicator;
}
