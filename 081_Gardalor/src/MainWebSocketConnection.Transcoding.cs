using System;

internal partial class MainWebSocketConnection
{
    /// <summary>
    /// The transcoded stream this session receives; nothing in the source starts one on a web socket, so it stays empty.
    /// </summary>
    private Guid TranscodedStreamId { get; set; }
}
