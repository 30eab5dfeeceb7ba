using System;
using System.IO;
using Gardalor.Frames.Sound;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A sound frame a client sends to a channel's camera (OutputSoundRequestProcessor); the frames of one client's
    /// sending share its session id, and one session at a time holds a channel.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ProxyContiniousInputSoundRequest : ServerRequest
    {
        public ProxyContiniousInputSoundRequest(ServerUrls serverUrls, Guid channelId, AuthInfo authInfo, Guid outputSoundSessionId, RawSoundFrame frame)
            : base(serverUrls, channelId, authInfo)
        {
            OutputSoundSessionId = outputSoundSessionId;
            Frame = frame;
        }

        public Guid OutputSoundSessionId { get; set; }

        public RawSoundFrame Frame { get; set; }
    }

    /// <summary>The server's answer that a request was carried out.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerResponseOk
    {
    }

    /// <summary>The server's answer that a request failed, with the error.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerResponseError
    {
        public ServerResponseError(Exception error)
        {
            Message = error.Message;
        }

        public string Message { get; private set; }
    }

    /// <summary>Writes the answers of a sound request into the answer's stream as the client reads objects (serialized one after another).</summary>
    public class SoundResponseWriter
    {
        public void Write(Stream stream, object answer)
        {
            BinarySerializer.Serialize(stream, answer);
        }
    }

    /// <summary>The headers of a sound request's answer: none besides the client-server answer's own.</summary>
    public class SoundResponseHeaders
    {
    }

    /// <summary>One answer of a request written into the answer's stream, flushed when done.</summary>
    public sealed class ResponseEnvelope : IDisposable
    {
        private readonly Stream _stream;
        private readonly SoundResponseWriter _writer;

        public ResponseEnvelope(Stream stream, SoundResponseWriter writer, SoundResponseHeaders headers)
        {
            _stream = stream;
            _writer = writer;
        }

        public void Write(object answer)
        {
            _writer.Write(_stream, answer);
        }

        public void Dispose()
        {
            _stream.Flush();
        }
    }
}
