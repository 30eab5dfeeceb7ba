/// <summary>
/// RTSP - Ответ на запрос
/// </summary>
internal abstract class RtspResponseBase : RtspResponse {
    /// <summary>
    /// Sequence number echoed in every reply so the client can pair it with its request.
    /// </summary>
    public readonly int CSeq;
    protected RtspResponseBase(int cSeq) {
        this.CSeq = cSeq;
    }
}
