/*
 * Represents a channel-and-stream pair as a text token of the form "{guid}_{name}", where the name
 * is one of four fixed strings. Parse and ToString are inverses for the four supported StreamTypes
 * values. ToString writes the Guid in its default hyphenated form, which contains no underscore,
 * so Parse can split it apart again. Both directions throw ArgumentException for any other stream
 * type or name.
 */
using System;
using Gardalor;

class ChannelStreamToken
{
    private const string MainStreamName = "main";
    private const string AltStreamName = "alt";
    private const string SecondAltStreamName = "secondalt";
    private const string ThirdAltStreamName = "thirdalt";

    private readonly Guid _channelId;
    private readonly StreamTypes _streamType;

    public ChannelStreamToken(Guid channelId, StreamTypes streamType)
    {
        _channelId = channelId;
        _streamType = streamType;
    }

    public Guid ChannelId => _channelId;
    public StreamTypes StreamType => _streamType;

    public static ChannelStreamToken Parse(string parsedString)
    {
        // RemoveEmptyEntries tolerates leading, trailing or doubled underscores, so
        // "_{guid}__main" still yields two parts. A name with an extra underscore, such as
        // "{guid}_main_x", yields three parts and is rejected. A null input throws
        // NullReferenceException here.
        string[] splittedToken = parsedString.Split(new char[]{'_'}, StringSplitOptions.RemoveEmptyEntries);
        if (splittedToken.Length != 2)
        {
            throw new ArgumentException($"Unexpected token format - {parsedString}");
        }

        string rawChannelId = splittedToken[0];
        string rawStreamType = splittedToken[1];

        if (!Guid.TryParse(rawChannelId, out Guid channelId))
        {
            throw new ArgumentException($"Unexpected token channelId format - {parsedString}");
        }

        StreamTypes streamType = ParseStreamType(rawStreamType);

        return new ChannelStreamToken(channelId, streamType);
    }

    /// <summary>
    /// Used by ToString and by profile naming elsewhere, so every text form of a token goes through
    /// this mapping.
    /// </summary>
    public static string StreamTypeName(StreamTypes streamType)
    {
        switch (streamType)
        {
            case StreamTypes.Main:
                return MainStreamName;
            case StreamTypes.Extra:
                return AltStreamName;
            case StreamTypes.Extra2:
                return SecondAltStreamName;
            case StreamTypes.Extra3:
                return ThirdAltStreamName;
            default:
                throw new ArgumentException($"Unexpected stream type format - {streamType}");
        }
    }

    public override string ToString()
    {
        string rtspStreamString = StreamTypeName(StreamType);
        return $"{ChannelId}_{rtspStreamString}";
    }

    private static StreamTypes ParseStreamType(string rawStreamType)
    {
        // Matching is exact and case-sensitive: "main" maps to StreamTypes.Main, while "Main" is
        // rejected.
        switch (rawStreamType)
        {
            case MainStreamName:
                return StreamTypes.Main;
            case AltStreamName:
                return StreamTypes.Extra;
            case SecondAltStreamName:
                return StreamTypes.Extra2;
            case ThirdAltStreamName:
                return StreamTypes.Extra3;
            default:
                throw new ArgumentException($"Unexpected token stream type format - {rawStreamType}");
        }
    }
}
