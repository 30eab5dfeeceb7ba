/*
 * Reads MJPEG pictures from the HTTP response stream, delimiting each one by its two-byte start
 * and end markers with both markers kept. The loop runs until the stop token is cancelled. Each
 * segment that begins with the start marker becomes a RawMJPEGFrame, which is published and then
 * pushed to the base provider.
 */
using System.Threading;

    public abstract class MjpegSubStreamBase6 : HttpStreamSourceBase3
	{
		public MjpegSubStreamBase6( Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams ) : base( conParams, subParams )
		{
        }

        protected override void PlaybackLoop( CancellationToken stopMark)
		{
			var startMarker = new byte[] { 0xff, 0xd8 };
			var endMarker = new byte[] { 0xff, 0xd9 };
			var reader = new DelimitedStreamReader( ResponseStream, startMarker, endMarker, MideDor.DevCon.MeritLilin.Models.DALTENIA.Basic.Parser.IncomingBorder.Both );

            while ( !stopMark.IsCancellationRequested )
			{
				var frameData = reader.ReadSegment();
				// A null or empty segment ends playback with a SubStreamException.
				if ( frameData == null || frameData.Length == 0 )
				{
                    throw new Basic.Device.CameraService.SubStreamException( @"MeritLilin_Mjpeg_SubStream. Парсер возвратил пустой массив.");
				}

				// A segment that doesn't begin with the start marker is dropped without a frame.
				if ( frameData[0] == 0xff && frameData[1] == 0xd8 )
				{
					var frame = new Gardalor.Frames.Video.RawMJPEGFrame();

					FrameProviderBase3.PublishRawFrame( frame );
                    frame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom( frameData );
                    base.PushFrame( frame );
				}
			}
		}
	}
