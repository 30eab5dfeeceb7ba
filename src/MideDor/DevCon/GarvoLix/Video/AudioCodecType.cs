namespace MideDor.DevCon.GarvoLix.Video
{
    /// <summary>
    /// The audio codec a GarvoLix stream descriptor holds beside its GarvoLixStreamType; no caller names a value.
    /// </summary>
    public enum AudioCodecType
    {
    }
}
