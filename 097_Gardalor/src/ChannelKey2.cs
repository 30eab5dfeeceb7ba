/*
 * Immutable key pairing a stream type with a channel guid, so two keys built from the same pair
 * compare equal and hash alike for dictionary or set lookups. Both fields are set once in the
 * constructor, so a stored key's hash never changes.
 */
using System;
using Gardalor.IpDevices;

internal class ChannelKey2
{
    private readonly ChannelStreamTypes _streamType;
    private readonly Guid _channelId;

    public ChannelStreamTypes StreamType
    {
        get { return _streamType; }
    }
    public Guid ChannelId
    {
        get { return _channelId; }
    }
    public ChannelKey2(ChannelStreamTypes streamType, Guid channelId)
	{
		_streamType = streamType;
        _channelId = channelId;
    }

    #region Equals Methods

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // An exact runtime type match is required, so a derived instance never equals a base
        // instance even with identical fields.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((ChannelKey2)obj);
    }

    public override int GetHashCode()
    {
        // Multiplication binds tighter than XOR, so stream type 2 with guid hash h gives 794 ^ h.
        return (int)_streamType * 397 ^ ChannelId.GetHashCode();
    }

    protected bool Equals(ChannelKey2 other)
    {
        if (_streamType == other._streamType)
        {
            return this.ChannelId.Equals(other.ChannelId);
        }
        else
        {
            return false;
        }
    }

    #endregion

}
