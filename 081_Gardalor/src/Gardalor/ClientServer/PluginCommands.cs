using System;
using System.Collections.Generic;
using System.IO;
using Gardalor.Analysis;

namespace Gardalor.Analysis
{
    /// <summary>A client's command to an analytics plug-in on channels: the plug-in's id and the command object's bytes.</summary>
    [Serializable]
    [GardalorSerializable]
    public class PluginCommand
    {
        public Guid PluginId { get; set; }

        public List<Guid> ChannelIds { get; set; }

        /// <summary>The client connection that sends the command.</summary>
        public int ClientId { get; set; }

        /// <summary>The command object, serialized.</summary>
        public byte[] ObjectBytes { get; set; }
    }

    /// <summary>Hands a plug-in command to the plug-in's analyst on a channel, and gives back its result.</summary>
    public interface IAnalystPluginCommandSender
    {
        object SendCommand(Guid channelId, Guid pluginId, object command);
    }

    /// <summary>The running server's plug-in commands (ServerHost.ProcessPluginCommand: the channel's analyser).</summary>
    public class AnalystPluginCommandSender : IAnalystPluginCommandSender
    {
        public object SendCommand(Guid channelId, Guid pluginId, object command)
        {
            return ServerContext.GetInstance().ProcessPluginCommand(channelId, 0, pluginId, command);
        }
    }
}

namespace Gardalor.ClientServer
{
    /// <summary>A client's plug-in command on channels, answered with each channel's result (ExecutePluginCommandRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class ExecutePluginCommandRequest : ServerRequest
    {
        public ExecutePluginCommandRequest(string serverUrl, AuthInfo authInfo, PluginCommand command)
            : base(serverUrl, authInfo)
        {
            Command = command;
        }

        public PluginCommand Command { get; set; }
    }

    /// <summary>The older form of ExecutePluginCommandRequest, its results sent in length-prefixed pieces (PluginCommandRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class PluginCommandRequest : ServerRequest
    {
        public PluginCommandRequest(string serverUrl, AuthInfo authInfo, PluginCommand command)
            : base(serverUrl, authInfo)
        {
            Command = command;
        }

        public PluginCommand Command { get; set; }
    }

    /// <summary>Tells the reader of a large answer how many pieces follow.</summary>
    [Serializable]
    [GardalorSerializable]
    public class LargePayloadWrapper
    {
        public LargePayloadWrapper(int partsCount)
        {
            PartsCount = partsCount;
        }

        public int PartsCount { get; private set; }
    }

    /// <summary>Writes data into a client's answer stream, flushed when asked.</summary>
    public sealed class ChannelWriter : IDisposable
    {
        private readonly Stream _stream;

        public ChannelWriter(Stream stream)
        {
            _stream = stream;
        }

        public void Write(byte[] buffer, int offset, int count, bool flush)
        {
            _stream.Write(buffer, offset, count);
            if (flush)
                _stream.Flush();
        }

        public void Dispose()
        {
            _stream.Flush();
        }
    }

    /// <summary>
    /// The server's data connections to its clients: an answer stream written through a ChannelWriter (the writes go
    /// straight into the HTTP answer; the window of unacknowledged writes and the timeout asked for are not needed there).
    /// </summary>
    public class TcpDataServer
    {
        public ChannelWriter DataTransmit(Stream stream, int windowSize, int timeoutMs)
        {
            return new ChannelWriter(stream);
        }
    }
}
