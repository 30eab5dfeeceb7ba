/// <summary>
/// Класс, описывающий архивный канал
/// </summary>
public class StreamTrack
{
    #region Members

    /// <summary>
    /// Plain backing fields; the properties below read and write them with no checks, so the port
    /// stays 0 until it is set.
    /// </summary>
    private int _port;
    private string _videoInput;
    private string _id;
    private string _url;

    public int RtspPort
    {
        get { return _port; }
        set { _port = value; }
    }

    public string VideoInputId
    {
        get { return _videoInput; }
        set { _videoInput = value; }
    }

    public string Id
    {
        get { return _id; }
        set { _id = value; }
    }

    public string StreamPath
    {
        get { return _url; }
        set { _url = value; }
    }

    #endregion

    /// <summary>
    /// videoInput may be null; LoadArchiveTracks passes null here and sets VideoInputId afterwards
    /// in its object initializer.
    /// </summary>
    public StreamTrack(string id, string videoInput)
    {
        this.Id = id;
        this.VideoInputId = videoInput;
    }
}
