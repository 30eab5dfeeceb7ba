/*
 * Receives a camera's live H.264 stream over a command connection and lists archive fragments.
 * StreamRequestSession connects, obtains a data channel id and then requests the video stream.
 * ValidatingFrameStream reads that session's network stream, splits it into packets framed by
 * VideoFrameHeader3, checks each payload's NAL unit order with FrameSequenceValidator and hands
 * accepted chunks to a decoder whose frames go to the base class. OpenStream must run before the
 * parser is created, because the parser reads the session's stream. ArchiveFragmentProvider10
 * forwards fragment queries to a query object built with a shared time helper for the connection.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel.Custom;
using MideDor.DevCon.ConicsInfinityNs;
// The NS series stream's framework names joined to the built classes doing that work (README).
using HeaderChannel = SingleParser;
using NalUnitValidator = H264VideoCodec;
using ByteBufferReaderBaseSecondary = H264FrameBuilder;

internal static class FrameSequenceValidator {
    public static bool IsValidFrameSequence(ByteDataChunk chunk) {
        var unitCount = 0;
        var hasParameterSets = true;
        int startCodeOffset;
        var searchOffset = chunk.BeginOffset;
        while(FindNextStartCode()) {
            unitCount++;
            var unitType = ReadUnitType();
            // Resumes the search just past this start code, so the next match cannot be the same
            // one.
            searchOffset = startCodeOffset + ByteBufferReaderBaseSecondary.StartCode.Length;
            var isExpected = IsExpectedUnit(unitType);
            if(!isExpected) {
                return false;
            }
        }

        return true;
        bool IsExpectedUnit(NalUnitType type) {
            if(unitCount == 1) {
                switch(type) {
                case NalUnitType.PFrame:
                    // A leading P frame clears the flag, so any second unit after it is rejected.
                    hasParameterSets = false;
                    return true;
                case NalUnitType.Sps:
                    hasParameterSets = true;
                    return true;
                default:
                    return false;
                }
            }

            if(unitCount == 2) {
                var isPps = hasParameterSets && type == NalUnitType.Pps;
                return isPps;
            }

            if(unitCount == 3) {
                var isIFrame = hasParameterSets && type == NalUnitType.IFrame;
                return isIFrame;
            }

            return false;
        }

        bool FindNextStartCode() {
            // Counts the bytes from the search position to the chunk's end; BeginOffset is added
            // because searchOffset is an absolute buffer index.
            var remaining = chunk.Length + chunk.BeginOffset - searchOffset;
            startCodeOffset = ByteSearch.IndexOf2(chunk.Buffer, ByteBufferReaderBaseSecondary.StartCode, searchOffset, remaining);
            var found = !(startCodeOffset == -1);
            return found;
        }

        NalUnitType ReadUnitType() {
            var typeOffset = startCodeOffset + ByteBufferReaderBaseSecondary.StartCode.Length;
            // The whole byte after the start code is cast to the enum without masking.
            var type = (NalUnitType)chunk.Buffer[typeOffset];
            return type;
        }
    }
}

internal class StreamRequestSession {
    readonly ConnectionParameters _conParams;
    readonly InfinityCommandChannel _commandChannel;

    public StreamRequestSession(ConnectionParameters conParams, IBytesMemoryManager bytesMemoryManager) {
        _conParams = conParams;
        _commandChannel = new(conParams, bytesMemoryManager);
    }

    public NetworkStream Stream => _commandChannel.Stream;

    /// <summary>
    /// Order matters: the data channel id returned by the first request is embedded in the stream
    /// request, and both go over the connection opened here.
    /// </summary>
    public void StartStream(StreamTypes streamType) {
        _commandChannel.Connect();
        var dataChannelId = RequestDataChannel();
        RequestVideoStream(dataChannelId, streamType);
    }

    public void StopStream() => _commandChannel.Disconnect();

    int RequestDataChannel() {
        var response = _commandChannel.SendRequest(18, @"<DataChannelRequestCommand TransferProtocol=""2"" ChannelType=""1"" />");
        var dataChannelId = ParseDataChannelId(response);
        return dataChannelId;
    }

    void RequestVideoStream(int dataChannelId, StreamTypes streamType) {
        // Main maps to stream 1; every other stream type maps to 2.
        var streamId = streamType == StreamTypes.Main ? 1 : 2;
        var command = $@"<VideoStreamRequestCommand CameraId=""{_conParams.ChannelNum}"" " +
                      $@"StreamId=""{streamId}"" " +
                      $@"StreamFormat=""0"" " +
                      $@"DataChannelId=""{dataChannelId}"" />";

        _commandChannel.SendCommand(221, command);
    }

    static int ParseDataChannelId(string response) {
        // The digit group may match nothing, so an absent or empty attribute leaves idText empty
        // and int.Parse throws FormatException out of StartStream.
        var regex = new Regex("DataChannelId=\"(?<id>\\d*)\"");
        var match = regex.Match(response);
        var idText = match.Groups["id"].Value;
        int dataChannelId = int.Parse(idText);
        return dataChannelId;
    }
}

internal class VideoFrameHeader3 : CustomHeaderBase {
    /// <summary>
    /// Fixed 70-byte header with the big-endian 32-bit payload length at byte 47; for a payload of
    /// 1000, the packet spans 1070 bytes.
    /// </summary>
    const int HeaderSize = 70;
    const int PayloadLengthOffset = 47;

    readonly byte[] _signature = { 0xFF, 0x01, 0x00, 0x00 };
    public override int MinRecievedBytes => HeaderSize;
    public override byte[] Signature => _signature;

    /// <summary>
    /// Every header is accepted once its signature has been located.
    /// </summary>
    public override bool IsCorrect() => true;

    protected override void _Initialize(byte[] buffer, int offset) {
        PayloadLength = ((BigEndianReader)BigEndianReader.Instance()).ReadInt32(buffer, offset + PayloadLengthOffset);
        PacketLength = PayloadLength + HeaderSize;
        HeaderLength = HeaderSize;
    }

}

internal class ValidatingFrameStream : CameraStreamBase {
    readonly VideoCodec2 _nalUnitValidator;
    VideoStreamDecoder _frameSource;
    StreamRequestSession _session;

    public ValidatingFrameStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {
        // Defaults to false when the additional parameter is absent.
        var useNalUnitValidation = GetAdditionalParam("usenalunitvalidation", false);
        _nalUnitValidator = new NalUnitValidator(useNalUnitValidation);
    }

    protected override bool OpenStream(CancellationToken cancellationToken) {
        _session = new(conParams, memoryManager);
        _session.StartStream(subParams.StreamType);
        return true;
    }

    protected override void ClearSources() => _session.StopStream();

    protected override void PlaybackLoop(CancellationToken cancellationToken) {
        _frameSource = new VideoStreamDecoder(memoryManager);
        // Decoded frames go straight to the base class's PushFrame.
        _frameSource.FrameReceived += base.PushFrame;
        var channel = frameAssembler.CreateParser<HeaderChannel>(frameSource);
        channel.PacketHandler += OnChunkReceived;
        channel.ProcessPackets<VideoFrameHeader3>(cancellationToken);
    }

    void OnChunkReceived(CustomHeaderBase header, ByteDataChunk chunk) {
        var isValid = FrameSequenceValidator.IsValidFrameSequence(chunk);
        if(!isValid) {
            // The chunk is dropped rather than submitted, so the decoder only sees chunks that
            // passed the order check.
            LogHelper.LogError("Skip invalid frame", "84F524CD-2DC3-46D9-8424-F182C697E4F2");
            return;
        }

        _frameSource.Submit(chunk, true, _nalUnitValidator);
    }

    protected override ParserParameters CreateRtpParser() {
        // Reads from the command channel's stream, so this needs OpenStream to have created _session
        // first.
        var reader = new CustomStreamParser(_session.Stream, null);
        return reader;
    }
}

internal class ArchiveFragmentProvider10 : ArchiveProviderBase {
    readonly ArchiveFragmentQuery2 _fragmentQuery;

    public ArchiveFragmentProvider10(ConnectionParameters conParams) : base(conParams) {
        // The time helper comes from a shared lookup for these connection parameters rather than
        // being created here.
        var timeHelper = DeviceTimeHelperSharing.GetDeviceTimeSharedHelper(conParams);
        _fragmentQuery = new ArchiveFragmentQuery2(conParams, timeHelper, CgiCommandExecutorFactory.Create());
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to) {
        // Returns the query's list unchanged.
        var fragments = _fragmentQuery.GetArchiveFragments(from, to);
        return fragments;
    }
}
