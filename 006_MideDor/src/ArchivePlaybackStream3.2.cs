/*
 * Plays a list of archive fragments over two TCP connections. The first connection is
 * authenticated, reads the accepted message and carries the playback commands. The second
 * connection is bound to the resulting session id and carries the Claim command. Every command is
 * a JSON OPPlayBack request naming the current fragment's file and minute bounds in local time,
 * and each one waits for its reply before the next is sent. StartPlayback opens both connections
 * and starts fragment 0 with a seek to StartTime. Restart moves to the next fragment without
 * seeking, so it needs StartPlayback to have created the transports first.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

class ArchivePlaybackStream3 : ArchiveSource
{
    #region Fields
    public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// The placeholders are the action, start, end, file name, numeric value and session id.
    /// Doubled braces are literal JSON braces for string.Format.
    /// </summary>
    private const string COMMAND_FORMAT = @"{{ ""Name"" : ""OPPlayBack"", ""OPPlayBack"" : {{ ""Action"" : ""{0}"", ""StartTime"" : ""{1}"", ""EndTime"" : ""{2}"", ""Parameter"" : {{ ""FileName"" : ""{3}"", ""PlayMode"" : ""ByName"", ""TransMode"" : ""TCP"", ""Value"" : {4} }} }}, ""SessionID"" : ""{5}"" }}";

    private readonly ArchiveSubStreamParameters _archiveSubParams;

    private readonly List<ArchiveFile> _fragments;

    /// <summary>
    /// Index of the fragment being played. It starts at 0 and is only ever increased, by Restart.
    /// </summary>
    private int _nextFragmentIdx;

    private DeviceResponseReader _transportUploadStream;
    #endregion

    #region Ctor
    public ArchivePlaybackStream3(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams, List<ArchiveFile> archiveFiles) : base(conParams, new SubStreamParameters(StreamTypes.Video))
    {
        _archiveSubParams = archiveSubParams;

        _fragments = archiveFiles;
    }
    #endregion

    #region ArchiveSource implementation

    public override void StartPlayback()
    {
        DL = CreateConnection();
        var stream = DL.GetStream();
        _Transport = new DeviceResponseReader(stream, 0);
        Authentificate();
        RecieveAceptedMessage();

        UL = CreateConnection();
        var uploadStream = UL.GetStream();
        _transportUploadStream = new DeviceResponseReader(uploadStream, _sessionId);
        // The requested start time becomes the seek target inside the first fragment.
        StartFragment(_archiveSubParams.StartTime.ToLocalTime());
    }

    /// <summary>
    /// Restart transport
    /// </summary>
    public void Restart()
    {
        // The index is advanced before the bounds check, so after the throw it points past the end
        // of the list.
        _nextFragmentIdx++;
        if (_nextFragmentIdx >= _fragments.Count)
            throw new EndOfArchiveException("Нет фрагментов для воспроизведения");

        StartFragment();
    }
    #endregion


    #region Private methods
    void StartFragment(DateTime seekDate = default(DateTime))
    {
        var fragment = _fragments[_nextFragmentIdx];
        // The bounds are converted to local time because the device receives local time strings in
        // TimeFormat.
        var fragmentStart = fragment.GetMinuteStart().ToLocalTime();
        var fragmentEnd = fragment.GetMinuteEnd().ToLocalTime();
        var beginTime = fragmentStart.ToString(TimeFormat);
        var endTime = fragmentEnd.ToString(TimeFormat);

        // Подтверждаем, что находимся в режиме "Claim" 
        SendPlaybackStrCommand(_transportUploadStream, "Claim", 1424, beginTime, endTime);

        // "Стартуем" проигрывание фрагмента
        SendPlaybackStrCommand(_Transport, "Start", 1420, beginTime, endTime);

        // Перематывааем фрагмент
        if (seekDate > fragmentStart && seekDate < fragmentEnd)
        {
            // A seek runs only when the target lies strictly inside the fragment. The default date
            // passed by Restart never qualifies, and a start exactly on a fragment boundary also
            // plays from the fragment's start.
            SendPlaybackStrCommand(_Transport, "Pause", 1420, beginTime, endTime);
            SendPlaybackStrCommand(_Transport, "Locate", 1420, seekDate.ToString(TimeFormat), endTime);
            SendPlaybackStrCommand(_Transport, "Continue", 1420, beginTime, endTime);
        }

        // Если необходима особая скорость - напрямую её указываем
        if (_archiveSubParams.Speed != 1)
        {
            // Speeds above 1 send Fast and speeds below 1 send Slow. A speed of exactly 1 sends
            // nothing extra.
            var action = _archiveSubParams.Speed > 1 ? "Fast" : "Slow";
            var value = 1;
            SendPlaybackStrCommand(_Transport, action, 1420, beginTime, endTime, value);
        }
    }

    void SendPlaybackStrCommand(DeviceResponseReader transport, string action, int msgId, string beginTime, string endTime, int value = 0)
    {
        // The session id is sent as uppercase hex with a 0x prefix; for example, 255 becomes
        // "0xFF".
        var sid = "0x"+_sessionId.ToString("X");

        var cmd = string.Format(COMMAND_FORMAT, action, beginTime, endTime, _fragments[_nextFragmentIdx].GetFileName(), value, sid);

        transport.SendData(msgId, cmd);
        // The reply is expected under the next message id, for example 1421 for 1420. Its content
        // is read and discarded.
        transport.ReadAsciiResponse(msgId + 1);
    }

    #endregion
}
