/*
 * Streams audio to a device by opening one HTTP POST body stream and writing raw frame bytes into
 * it. Frames go out in pairs: the first of each pair is held, and when the next arrives both are
 * copied into one pooled buffer and written with a single write. The constructor is private, so
 * CreateInitializedClient is the way to get a usable instance; it builds the request and opens the
 * stream. Dispose closes the request.
 */
using System.Net.Sockets;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Cgi;

class AudioClient
    : System.IDisposable, IAudioClient
{
    const string AudioQuery = "/cgi-bin/audio.cgi?action=postAudio&httptype=singlepart&channel=1";

    readonly IBytesMemoryManager _bytesMemoryManager;
    readonly RequestSettings _request;

    NetworkStream _stream;
    RawSoundFrame _pendingFrame;

    AudioClient(ConnectionParameters conParams, IBytesMemoryManager bytesMemoryManager)
    {
        _bytesMemoryManager = bytesMemoryManager;

        var connector = new RequestSettings(conParams, AudioQuery);
        connector.SetMethod("POST");
        connector.SetContentType("Audio/G.711A");
        // The declared length is a fixed number, not the size of any frame; frames are written
        // into the open body as they arrive.
        connector.SetContentLength(9999999);
        connector.SetAuthenticationType(WebRequestAuthenticationType.Basic);

        _request = connector;
    }

    public static AudioClient CreateInitializedClient(ConnectionParameters conParams, IBytesMemoryManager bytesMemoryManager)
    {
        var retval = new AudioClient(conParams, bytesMemoryManager);
        retval._stream = retval._request.OpenStream();
        return retval;
    }

    public void Send(RawSoundFrame soundFrame)
    {
        // With an odd number of frames, the last one stays held here, and Dispose does not write
        // it.
        if (_pendingFrame == null)
        {
            _pendingFrame = soundFrame;
            return;
        }

        // For two 160-byte frames this is 320, with the held frame at offset 0 and the new one at
        // offset 160.
        int length = _pendingFrame.UndecodedRefData.Length + soundFrame.UndecodedRefData.Length;
        using (IReferencedBytes buffer = _bytesMemoryManager.CreateReferencedBytes(length))
        {
            ByteBufferWriter.Write(buffer, _pendingFrame.UndecodedRefData, 0);
            ByteBufferWriter.Write(buffer, soundFrame.UndecodedRefData, _pendingFrame.UndecodedRefData.Length);
            StreamHelper.Write(_stream, buffer);
        }

        // Clearing the held frame restarts the pairing, so the next call is held again.
        _pendingFrame = null;
    }

    public void Dispose()
    {
        _request.Close();
    }
}
