/*
 * Reads JPEG images from an already opened HTTP response and pushes each one as a raw MJPEG frame.
 * A subclass must set Response in its OpenStream and choose ParserKind. PlaybackLoop then picks a
 * frame reader for the response stream and loops until cancellation, passing each image to
 * ProcessJpeg.
 */
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using MideDor.DevCon.Sanyo.Basic.Parser;
using System;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using HttpStreamProvider3 = HttpStreamFrameProvider;

public abstract class MultipartStreamProvider : HttpStreamProvider3
{
    // fields
    protected ParserType ParserKind;

    // methods
    public MultipartStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        byte[] iFrameMarker;
        FrameReaderBase2 parser;
        string boundary = "noBoundary";
        string mediaType = this.Response.Headers[HttpResponseHeader.ContentType];
        if (mediaType != null)
        {
            foreach (string word in mediaType.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (word.Trim().StartsWith("boundary", StringComparison.OrdinalIgnoreCase))
                {
                    boundary = word.Split(new char[] { '=' })[1];
                }
            }
        }
        this.ResponseStream = this.Response.GetResponseStream();
        // FF D8 and FF D9 are the JPEG start-of-image and end-of-image markers, used only by the
        // Pattern reader as frame delimiters.
        iFrameMarker = new byte[] { 0xff, 0xd8 };
        byte[] pFrameMarker = new byte[] { 0xff, 0xd9 };
        // Main selects HeaderedFrameReader2, Pattern selects the marker-based reader, and any
        // other value selects FrameReaderBase2.
        if (this.ParserKind == ParserType.Main)
        {
            parser = new HeaderedFrameReader2(this.ResponseStream);
        }
        else if (this.ParserKind == ParserType.Pattern)
        {
            parser = new BoundaryFrameReader(this.ResponseStream, iFrameMarker, pFrameMarker, IncomingBorder.Both);
        }
        else
        {
            parser = new FrameReaderBase2(this.ResponseStream);
        }
        // Cancellation is checked only between reads, so a read in progress finishes first.
        while (!cancellationToken.IsCancellationRequested)
        {
            byte[] jpegBytes = parser.ReadFrame();
            if (jpegBytes == null)
            {
                // A null frame from the reader ends playback with a SubStreamException rather than
                // being skipped.
                throw new SubStreamException("Парсер возвратил пустой массив.");
            }
            this.ProcessJpeg(jpegBytes);
        }
    }

    private void ProcessJpeg(byte[] bytes)
    {
        if ((bytes != null) && (bytes.Length != 0))
        {
            // Only buffers starting with the start-of-image marker are published; anything else,
            // including an empty buffer, is dropped silently.
            if ((bytes.Length >= 2) && (bytes[0] == 0xff) && (bytes[1] == 0xd8))
            {
                RawMJPEGFrame frame = new RawMJPEGFrame();
                FrameProviderBase3.PublishRawFrame(frame);
                frame.UndecodedRefData = this.ReferencedBytesFactory.CreateReferencedBytesFrom(bytes);
                base.PushFrame(frame);
            }
        }
    }
}
