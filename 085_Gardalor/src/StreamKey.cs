internal partial struct ArchiveStreamKey: System.IEquatable<ArchiveStreamKey>{
    private readonly ArchiveMediaDescriptionKey _descriptor;
    private readonly System.Guid      _driveId;
    private readonly System.Guid      _groupId;
    private readonly System.Guid      _channelId;

    public ArchiveMediaDescriptionKey GetDescriptor(){
        return _descriptor;
    }

    public System.Guid GetChannelId(){
        return _channelId;
    }

    public System.Guid GetDriveId(){
        return _driveId;
    }

    public System.Guid GetGroupId(){
        return _groupId;
    }

    /// <summary>
    /// Parameters come in the order descriptor, drive, group, channel, and each is stored in the
    /// field of the same name.
    /// </summary>
    public ArchiveStreamKey(ArchiveMediaDescriptionKey info,
        System.Guid                 driveId,
        System.Guid                 groupId,
        System.Guid                 channelId){
        _descriptor=info;
        _driveId=driveId;
        _channelId=channelId;
        _groupId=groupId;

    }


    //-------------------Protobuf-------------------
    public static int SizeInBytes{
        // Sum of the serializer header size, the descriptor's serialized size and two fixed byte
        // counts.
        get{
            return SerializationHelper.GetHeaderSize()
                   + ArchiveMediaDescriptionKey.SerializedSize
                   +8
                   +48;
        }
    }

    //--------------------Object---------------------
    public bool ValueEquals(object obj){
        // Full value comparison: the descriptor is compared by ValueEquals, and drive, group and
        // channel ids must also all match.
        if(!(obj is ArchiveStreamKey))
            return false;

        var other=(ArchiveStreamKey)obj;
        if
        (_descriptor.ValueEquals(other._descriptor))
        {
            if
            (_driveId.Equals(other._driveId))
            {
                if
                (_groupId.Equals(other._groupId))
                    return
                    _channelId.Equals(other._channelId)
                        ;
            }
        }

        return false;
    }

    //--------------------Equatable--------------------
    public bool Equals(ArchiveStreamKey other){
        // Only the channel id is compared, so two keys that differ in descriptor, drive or group
        // still count as equal here and as dictionary keys.
        return _channelId.Equals(other._channelId);
    }

    //--------------------Base Class-------------------
    public override bool Equals(object obj){
        if(!(obj is ArchiveStreamKey))
            return false;

        return Equals((ArchiveStreamKey)obj);
    }

    /// <summary>
    /// Matches Equals: the hash uses only the channel id, so keys that are equal by Equals always
    /// hash alike.
    /// </summary>
    public override int GetHashCode(){
        return _channelId.GetHashCode();
    }
}
