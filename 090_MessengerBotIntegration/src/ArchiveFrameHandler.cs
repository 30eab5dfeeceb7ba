/*
 * Answers archive-frame messenger requests by turning the requested local time into UTC and asking
 * the decoding frame provider for a frame on a long-running task. The decoded bytes are then
 * wrapped as a bitmap together with the frame's own time. A missing frame and any exception both
 * end in null, and exceptions are also logged with the channel id.
 */
using System;
using System.Threading.Tasks;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Gardalor.Util.TaskUtility;

internal class ArchiveFrameHandler : MessengerRequestProcessorBase {
	private readonly DecodingFrameProvider _decodingFrameProvider;

	public ArchiveFrameHandler( ICommonConfigReader commonConfigReader,
								ISingleServerConfigReader singleServerConfigReader,
								IMessengerBotConnector botServiceConnection,
								DecodingFrameProvider decodingFrameProvider ) : base( commonConfigReader,
																					  singleServerConfigReader,
																					  botServiceConnection ) {
		_decodingFrameProvider = decodingFrameProvider;
	}

	protected override async Task<FrameWithDateDisposibleWrapper>
		GetFrameAsync( MessengerRequestParameters parameters ) {
		try {
			// The requested time is treated as local time and turned into UTC using the offset
			// in effect at that time, so daylight saving is applied. For example, 12:00 at UTC+3 becomes
			// 09:00 UTC.
			DateTime frameTimeUtc = parameters.FrameTime - TimeZoneInfo.Local.GetUtcOffset( parameters.FrameTime );
			// Both locals are filled through ref inside the lambda and are read only after the
			// await, so they hold the provider's results by then.
			DecodingFrameSession frameSession = null;
			DateTime frameTime = default( DateTime );

			bool prepare = await TaskLauncher.RunLongRunningTaskAsync( () => {
					   bool result = _decodingFrameProvider.TryGetFrame( parameters.ChannelId,
																		 frameTimeUtc,
																		 ref frameSession,
																		 ref frameTime );
					   return result;
				   } );

			// Null tells the caller that no frame exists for this channel and time, the same
			// signal the catch block gives on failure.
			if( !prepare ) {
				return null;
			}

			// The session is disposed once the bitmap has been built from its bytes, whether
			// building succeeds or throws.
			using( DecodingFrameSession decodedFrame = frameSession ) {
				return new FrameWithDateDisposibleWrapper( new System.Drawing.Bitmap( new System.IO.MemoryStream( decodedFrame.GetFrameBytes() ) ),
										   frameTime );
			}
		} catch( Exception exception ) {
			logger.LogException( exception,
								 string.Format( "Error while getting a frame for channel {0}",
												parameters.ChannelId ) );

			return null;
		}
	}
}  // ArchiveFrameHandler
