namespace MideDor.DevCon.Torvizo.Models.V_Series.Video
{
    /// <summary>
    /// The kind of a V-series message (TorvizoStreamBase): the three digits it starts with. No source gives the
    /// codes of the messages the camera sends, so each takes the code of the request that asks for it
    /// (103 main video, 180 alternative video, 108 sound, 122 detection, as TorvizoStreamBase's login sends them).
    /// </summary>
    public enum KmrnPayloadType
    {
        MainVideo = 103,
        Audio = 108,
        Detection = 122,
        AlternativeVideo = 180,
    }
}
