/*
 * Receives binary frames from a WebSocket connection, requires the first well-formed frame to
 * carry valid credentials, and then hands each parsable frame to the external frame provider.
 * Success is remembered in _isAuthorized, so later frames skip the check, while a failed check
 * closes the connection with a protocol error. The channel id from the authorizing header is kept
 * so Dispose can remove that camera from the provider.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using Gardalor;
using Gardalor.CloudProviding;
using Gardalor.Config;
using Gardalor.ClientServer.WebSockets;

internal class CloudFrameReceiver : IDisposable
{
    private readonly ConnectionController _connectionController;
    private readonly IExternalBinaryFramesProvider _externalWriter;
    private readonly IAuthorizator _authorizator;
    /// <summary>
    /// Stays false after a failed attempt, so every following frame re-runs the credential check
    /// until one passes.
    /// </summary>
    private bool _isAuthorized;
    private Guid _channelId;

    public CloudFrameReceiver(ConnectionController connectionController,
        IExternalBinaryFramesProvider externalBinaryFramesProvider, IAuthorizator authorizator)
    {
        _connectionController = connectionController;
        _externalWriter = externalBinaryFramesProvider;
        _authorizator = authorizator;
    }

    public bool HasCorrectStartMarker(byte[] bytes)
    {
        return BinaryFrame.IsCorrectStartMarker(bytes);
    }

    public void ProcessFrame(byte[] bytes)
    {
        if (!BinaryFrame.IsCorrectStartMarker(bytes))
        {
            return;
        }

        if (!_isAuthorized)
        {
            // The authorizing frame is not consumed here: once it passes, it falls through, is
            // parsed again and is forwarded like any other frame.
            _isAuthorized = IsAuthorizationCorrect(bytes);

            if (!_isAuthorized)
            {
                _connectionController.CloseConnectionAsync(WebSocketCloseStatus.ProtocolError,
                    "incorrect authorization command.");

                return;
            }
        }

        BinaryFrame binaryFrame;
        try
        {
            binaryFrame = new BinaryFrame(bytes);
        }
        catch (IOException)
        {
            // ReadInt32 throws EndOfStreamException on a truncated buffer, and that derives from
            // IOException, so such frames are also dropped silently.
            return;
        }

        if (binaryFrame.BinaryFrameHeader == null)
        {
            return;
        }

        _externalWriter.AddFrame(binaryFrame);
    }

    public void Dispose()
    {
        if (_channelId != Guid.Empty)
        {
            _externalWriter.RemoveCamera(_channelId);
        }
    }

    private bool IsAuthorizationCorrect(byte[] bytes)
    {
        BinaryFrame authFrame;
        try
        {
            authFrame = new BinaryFrame(bytes);
        }
        catch (IOException)
        {
            return false;
        }

        if (authFrame.BinaryFrameHeader == null)
        {
            return false;
        }

        string userName = authFrame.BinaryFrameHeader.Usr;
        string passwordH = authFrame.BinaryFrameHeader.PwdH;

        // In service mode a header missing the user name or the password hash is accepted without
        // asking the authorizator, and _channelId stays empty, so Dispose removes no camera.
        if ((string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(passwordH))
            && ArchiveFlags.IsServiceMode())
        {
            return true;
        }

        _channelId = authFrame.BinaryFrameHeader.ChannelId;
        var info = new AuthInfo {UserName = userName, Password = passwordH};

        return _authorizator.TryGetAuthenticatedUser(info) != null;
    }
}
