/*
 * Reads the opened HTTP response as a multipart body and hands each part to the subclass.
 * CreateRtpParser wraps the client's response stream and headers with the parser settings held in
 * buffer. That requires OpenStream to have set streamClient first, since the field is null before
 * then. PlaybackLoop then pulls one chunk at a time and passes it to ProcessChunk, with the
 * parser's content type and headers, until cancellation is requested or isRunning becomes true.
 */
using Basic.Data;
using Basic.Exceptions;

using System.Collections.Generic;
using System.Threading;




public abstract class HttpStreamProviderBase : ConnectionProviderBase {
    protected HttpParserSettings buffer = new HttpParserSettings();
    protected HttpStreamProviderBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base (conParams, subParams) {
    }
    protected HttpStreamProviderBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters subParams) : base (conParams, subParams) {
    }
    protected override void PlaybackLoop(CancellationToken cancellationToken) {
        HttpMultipartParser iterator = frameAssembler.CreateParser<HttpMultipartParser>(frameSource);
        while (!cancellationToken.IsCancellationRequested && !isRunning) {
            ByteDataChunk chunk = iterator.ReadChunk(cancellationToken);
            ProcessChunk(chunk, iterator.ContentType, iterator.Headers);
        }
    }
    protected abstract void ProcessChunk(ByteDataChunk chunk, string contentType, Dictionary<string, string> headers);
    protected override ParserParameters CreateRtpParser() {
        return new ParserConfigurationStore(streamClient.ResponseStream, streamClient.ResponseHeaders, this.buffer);
    }
}
