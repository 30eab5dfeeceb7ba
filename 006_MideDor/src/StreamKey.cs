  /// <summary>
  /// Composite key for a media stream. Stream type, channel id, sub-stream id and an optional track
  /// index are fixed at construction, and a Label can be changed later. Equals compares all five
  /// values.
  /// </summary>
  public class StreamKey3
  {
    private readonly int? _trackIndex;
    private readonly int _streamType;
    private readonly string _channelId;
    private readonly string _subStreamId;
    private string _label;

    public StreamKey3(int streamType, string channelId, string subStreamId, int? trackIndex)
    {
      this._streamType = streamType;
      this._channelId = channelId;
      this._subStreamId = subStreamId;
      this._trackIndex = trackIndex;
    }
    


    public int? TrackIndex
    {
      get { return _trackIndex; }
    }

    public int StreamType
    {
      get { return _streamType; }
    }

    public string ChannelId
    {
      get { return _channelId; }
    }

    public string SubStreamId
    {
      get { return _subStreamId; }
    }

    /// <summary>
    /// Label takes part in Equals, so changing it after construction can make two keys that were
    /// equal stop being equal.
    /// </summary>
    public string Label
    {
      get { return _label; }
      set { _label = value; }
    }


    /// <summary>
    /// Strings compare by value, and nulls equal each other. A null or non-StreamKey3 argument
    /// returns false.
    /// </summary>
    public override bool Equals(object obj)
    {
      StreamKey3 subStreamIdHelper = obj as StreamKey3;
      
      if (subStreamIdHelper != null)
      {
        // TrackIndex compares as a nullable value: two nulls match, while null against 3 does not.
        if (subStreamIdHelper.StreamType == StreamType &&
            subStreamIdHelper.ChannelId == this.ChannelId &&
            subStreamIdHelper.TrackIndex == this.TrackIndex &&
            subStreamIdHelper.Label == this.Label &
            subStreamIdHelper.SubStreamId == this.SubStreamId)
        {
          return true;
        }
      }

      return false;
    }
  }
