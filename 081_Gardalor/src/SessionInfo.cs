/*
 * Holds an immutable snapshot of one session: its connection id, session id, recording session,
 * auth info and active flag, all set once in the constructor.
 */
using System;
using Gardalor;

internal class SessionInfo
{
    public Guid ConnectionId { get; }

    public Guid SessionId { get; }

    public IRecordingSession Connection { get; }

    public AuthInfo AuthInfo { get; }

    public bool IsActive { get; }

    public SessionInfo(Guid connectionId, Guid sessionId, IRecordingSession connection,
        AuthInfo authInfo, bool isActive)
    {
        ConnectionId = connectionId;
        SessionId = sessionId;
        Connection = connection;
        AuthInfo = authInfo;
        IsActive = isActive;
    }
}
