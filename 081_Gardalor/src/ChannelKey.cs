/*
 * Pairs a channel id with a stream type as a key compared by value, so separate instances with the
 * same pair match in dictionaries and equality checks; both parts are set only by the constructor.
 */
using System;

public class ChannelKey
    {
    	private System.Guid _channelId;
        private Gardalor.StreamTypes _streamType;

        public System.Guid ChannelId
        {
        	get
        	{
        		return _channelId;
        	}
        	private set
        	{
        		_channelId = value;
        	}
        }

        public Gardalor.StreamTypes StreamType
        {
        	get
        	{
        		return _streamType;
        	}
        	private set
        	{
        		_streamType = value;
        	}
        }

    	public ChannelKey(System.Guid channelId, Gardalor.StreamTypes streamType)
    	{
    		ChannelId = channelId;
    		StreamType = streamType;
    	}

    	/// <summary>
    	/// False for null or any object that is not a ChannelKey; otherwise both parts must be
    	/// equal.
    	/// </summary>
    	public override bool Equals(object obj)
    	{
    		var other = obj as ChannelKey;
    		if (ReferenceEquals(other, null))
    			return false;

    		if (ChannelId.Equals(other.ChannelId))
    			return StreamType.Equals(other.StreamType);
    		return false;
    	}

    	public override int GetHashCode()
    	{
    		// XOR of both hashes keeps equal keys on equal hashes, as Equals requires.
    		return ChannelId.GetHashCode() ^ StreamType.GetHashCode();
    	}

    	/// <summary>
    	/// Returns false whenever either side is null, including both null, so != is true in those
    	/// cases.
    	/// </summary>
    	public static bool operator ==(ChannelKey left, ChannelKey right)
    	{
    		if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
    			return false;

    		return left.Equals(right);
    	}

    	public static bool operator !=(ChannelKey left, ChannelKey right)
    	{
    		return !(left == right);
    	}
    }
