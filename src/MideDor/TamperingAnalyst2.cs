/*
 * Stands in for a camera with built-in tampering detection. No stream is opened and no sources are
 * held, so PlaybackLoop alone produces output. It sends defocus, hard replacing and trademark
 * changed events through the base class in that fixed order, for as long as the base's isRunning
 * flag stays false and the token is not cancelled. No state carries over between cycles, so every
 * cycle is identical.
 */
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Basic.Common;
using Basic.Common.Logging;
using Basic.Device.Analysts.PlateRecognition;
using Basic.Device.Analysts.QueueMonitoring;
using Basic.Device.Analysts.Tampering;
using Basic.Device.Analysts.SmokeAndFogDetection;
using Basic.Device.Analysts.AreaPeopleCounting;
using Basic.Device.Analysts.ThermalAlarm;
using System.Windows;
using System.Drawing.Imaging;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding.Commands;
using Gardalor.CommonCenter.Structures;
using Gardalor.CommonCenter.Structures.Objects;
using Gardalor.RealTimeFrameProviding.Rtfp;
using Basic.Common.Configuration;
using Basic.Common.Communication;
using Basic.EventServices.Commands.ServicesEventServices;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Collections.Concurrent;
using Gardalor.CommonCenter.Structures.Types;
using Newtonsoft.Json;
using Gardalor.CommonCon.FaceRecognition;

using Macroscop = MacroscopSDK;

namespace MideDor
{
	/// <summary>
	/// Simulated camera that cycles through three tampering kinds every 4 seconds.
	/// </summary>
	internal class TamperingAnalyst2 : CameraStreamBase
	{
		public TamperingAnalyst2(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams) { }

		/// <summary>
		/// Returns true without doing anything, since there is no source to connect to.
		/// </summary>
		protected override bool OpenStream(CancellationToken cancellationToken)
		{
			return true;
		}

		/// <summary>
		/// Left empty because OpenStream allocates nothing that would need releasing.
		/// </summary>
		protected override void ClearSources()
		{
		} 


		protected override void PlaybackLoop(CancellationToken cancellationToken)
		{
			// Stop is checked once per cycle, so a request can wait up to 4 seconds.
			while (!isRunning && !cancellationToken.IsCancellationRequested)
			{
				// Thread.Sleep blocks this thread and ignores the token, so cancellation during a
				// pause waits for the sleep to end.
				base.SendCameraBuiltInAnalystEvent(new CameraBuiltInTamperingEvent(TamperingType.Defocus));
				System.Threading.Thread.Sleep(1000);
				base.SendCameraBuiltInAnalystEvent(new CameraBuiltInTamperingEvent(TamperingType.HardReplacing));
				System.Threading.Thread.Sleep(1000);
				// The longer pause after this event ends the cycle before defocus repeats.
				base.SendCameraBuiltInAnalystEvent(new CameraBuiltInTamperingEvent(TamperingType.TrademarkChanged));
				System.Threading.Thread.Sleep(2000);
			}
		}
	}
}
