/*
 * Reads H.264 units from the HTTP response stream with a DelimitedStreamReader and feeds each one
 * to an H264FrameAssembler14, which reports finished frames through OnFrameDecoded. PlaybackLoop
 * creates the assembler, attaches the callback and resets it before reading anything, then loops
 * until the stop token is cancelled. Each frame from the assembler is first passed to
 * FrameProviderBase3.PublishRawFrame and then pushed to the base provider.
 */
using Gardalor.Frames.Video;
using System.Threading;
using H264FrameAssembler14 = H264RtpDepacketizer;

    //Обработчик видеопотока для потока в формате H.264
	public abstract class H264SubStreamBase : HttpStreamSourceBase3
	{
        protected H264FrameAssembler14 decoder;
		
        public H264SubStreamBase( Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams )
                                                                                                          : base( conParams, subParams ) {}

        protected override void PlaybackLoop( CancellationToken stopMark)
		{
			var startMarker = new byte[] { 0x00, 0x00, 0x01 };
			var endMarker = new byte[] { 0x00, 0x00, 0x01 };

            // A new assembler is created and reset on every PlaybackLoop run, so no partial frame
            // state carries over from an earlier run.
            decoder = new H264FrameAssembler14();
            decoder.FrameReceived = OnFrameDecoded;
            decoder.Reset();

            var reader = new DelimitedStreamReader( ResponseStream, startMarker, endMarker, MideDor.DevCon.MeritLilin.Models.DALTENIA.Basic.Parser.IncomingBorder.First );

            while ( !stopMark.IsCancellationRequested )
			{
				var nalUnit = reader.ReadSegment();
				// A null or empty segment ends playback with a SubStreamException. Cancellation is
				// checked only between segments, so a read that blocks also delays stopping.
				if ( nalUnit == null || nalUnit.Length == 0 )
				{
                    throw new Basic.Device.CameraService.SubStreamException(@"MeritLilin_H264_SubStream. Парсер возвратил пустой массив.");
				}

                // startTicks is passed by reference, so the assembler can change the provider's
                // timing field from one call to the next.
                decoder.ProcessNalUnit( nalUnit, 0, nalUnit.Length, false, StreamId, ref startTicks );
            }
		}

        protected void OnFrameDecoded( RawH264Frame frame )
        {
            FrameProviderBase3.PublishRawFrame( frame );
            base.PushFrame( frame );
        }
	}
