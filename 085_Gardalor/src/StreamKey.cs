internal partial struct StreamKey: System.IEquatable<StreamKey>,
                                   ArchiveFile{
    private readonly StreamDescriptor _descriptor;
    private readonly System.Guid      _driveId;
    private readonly System.Guid      _groupId;
    private readonly System.Guid      _channelId;

    public StreamDescriptor GetDescriptor(){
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

    public StreamKey(StreamDescriptor info,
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
        // Header size plus the descriptor type id value plus fixed 8 and 48 bytes.
        get{
            return SerializationHelper.GetHeaderSize()
                   + StreamDescriptor.TypeId
                   +8
                   +48;
        }
    }

    //--------------------Object---------------------
    public bool ValueEquals(object obj){
        // Compares every field, unlike Equals, which compares only Id.
        if(!(obj is StreamKey))
            return false;

        var other=(StreamKey)obj;
        if
        (Description.ValueEquals(other.Description))
        {
            if
            (Signature.Equals(other.Signature))
            {
                if
                (Token.Equals(other.Token))
                    return
                    Id.Equals(other.Id)
                        ;
            }
        }

        return false;
    }

    //--------------------Equatable--------------------
    public bool Equals(StreamKey other){
        // Equality and hash rest on Id alone, so keys differing only in other fields count as
        // equal in dictionaries.
        return Id.Equals(other.Id);
    }

    //--------------------Base Class-------------------
    public override bool Equals(object obj){
        if(!(obj is StreamKey))
            return false;

        return Equals((StreamKey)obj);
    }

    public override int GetHashCode(){
        return Id.GetHashCode();
    }
}
