/// <summary>
/// Читатель заголовков кадров.
/// </summary>
internal interface IFrameHeaderReader
{
    /// <summary>
    /// Читает заголовок как беззнаковое 32-битное число.
    /// </summary>
    uint ReadUIntHeader();

    /// <summary>
    /// Читает поле дорожки как беззнаковое 16-битное число.
    /// </summary>
    ushort ReadUShortField(TrackDescription track);

    /// <summary>
    /// The source's frames, packed into RTP packets, as they arrive.
    /// </summary>
    event System.Action<RtpPackedFrame> FrameArrived;
}
