/*
 * Reads the camera's metadata stream over RTSP and routes each text event to motion and I/O
 * monitoring, to optional video motion detection and to optional plate recognition. The
 * constructor fixes the transport list and PlayerRegistry settings. TryStartStreaming builds the
 * monitor, the identity, the plate parser and client, and the detection helper before the base
 * start. OnDataReceived decodes each chunk as UTF-8 and passes the same text to each consumer.
 * ReleaseResources unhooks and disposes what the start created.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows;

using Basic.Data;
using Basic.Exceptions;
using Basic.Helpers;
using Basic.Storage;
using Basic.Protocols.RtspRtp.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Protocols.Xmpp;
using Basic.Parsing.TransportLevel.Custom;
using Basic.Device.Alarm.Detection;
using Basic.Device.Analysts.PlateRecognition;
using Basic.Device.Analysts.Events;

using Gardalor.Infosystem.I_O;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Settings;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Meta;

using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.Detection;


namespace MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.RtspPrimariesProcessing
{
	public class MotionAnalysisStream : RtspStreamBase
	{
		public MotionAnalysisStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
		{
			// Limits this stream to these three RTSP transports, in this sequence.
			this.LocalSequenceRtspTransports = new List<ConnectionType>
			{
				ConnectionType.RtspUdpOverBuiltInAxisMj,
				ConnectionType.RtspUdpOnlyMulticast,
				ConnectionType.RtspHttpTcp
			};
			PlayerRegistry.SetMaxPacketSize(64000);
			PlayerRegistry.SetReconnectEnabled(true);
			// Built here so GetStreamIndex and GetStreamPath have an identity before
			// TryStartStreaming replaces it.
			this.cameraIdentity = new CameraIdentity(conParams, subParams);
		}

		protected override int GetStreamIndex()
		{
			return this.cameraIdentity.GetStreamIndex();
		}

		protected override string GetStreamPath()
		{
			return this.cameraIdentity.GetStreamPath();
		}

		protected override NetworkStreamType GetNetworkStreamType()
		{
			// For example, sound on with motion detection enabled gives VideoAndMetaAndAudio;
			// sound off with no motion detection, I/O or plate analyst gives Video.
			NetworkStreamType networkStreamType = conParams.IsSoundOn ? NetworkStreamType.VideoAndAudio : NetworkStreamType.Video;
			// Metadata is requested whenever a consumer of it is enabled: camera motion detection,
			// I/O processing or the built-in plate analyst.
			if (conParams.IsCamMDEnabled || conParams.IsIOProcessingOn || AnalystSettings.IsCameraBuiltInAnalystEnabled(conParams, AnalystType.PlateRecognition))
			{
				networkStreamType = (networkStreamType == NetworkStreamType.VideoAndAudio ? NetworkStreamType.VideoAndMetaAndAudio : NetworkStreamType.VideoAndMeta);
			}
			return networkStreamType;
		}

		protected override bool TryStartStreaming(CancellationToken cancellationToken)
		{
			this.motionMonitor = new CameraMotionMonitor(conParams);
			this.motionMonitor.IoEventChanged += this.OnIoEventChanged;
			this.motionMonitor.InfoTypeChanged += this.OnInfoTypeChanged;

			this.cameraIdentity = new CameraIdentity(this.conParams, this.subParams);

			// When the plate analyst is off, plateEventParser stays null, and the null-conditional
			// call in OnDataReceived then skips plate parsing.
			if (AnalystSettings.IsCameraBuiltInAnalystEnabled(conParams, AnalystType.PlateRecognition))
			{
				this.plateEventParser = new PlateEventParser3();
				this.plateSearchClient = new PlateSearchClient(this.ConParams);
			}

			if (conParams.IsCamMDEnabled)
			{
				// This can throw a ConnectionException from the application list query, before the
				// base start is reached.
				this.InitializeMotionDetection();
			}

			return base.TryStartStreaming(cancellationToken);
		}

		protected override void ReleaseResources()
		{
			// Handlers are removed before Dispose; detectionHelper is null when motion detection
			// was off or not supported, hence the null-conditional call.
			this.motionMonitor.IoEventChanged -= this.OnIoEventChanged;
			this.motionMonitor.InfoTypeChanged -= this.OnInfoTypeChanged;
			this.motionMonitor.Dispose();

			this.detectionHelper?.FreeResources();

			base.ReleaseResources();
		}

		protected override void OnDataReceived(ByteDataChunk chunk, bool marker, double timestamp)
		{
			// Each chunk's bytes are read as one UTF-8 text event; that same string is passed to
			// the monitor, the detection helper and the plate parser.
			string videoMotionDetectionEvent = System.Text.Encoding.UTF8.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);

			motionMonitor.ProcessData(videoMotionDetectionEvent);

			// The detection helper receives data only after InitializeMotionDetection has set this
			// flag.
			if (isMotionDetectionActive)
			{
				detectionHelper.ProcessDetectionData(videoMotionDetectionEvent);
			}

			Basic.Device.Analysts.PlateRecognition.CameraBuiltInPlateRecognitionEvent cameraBuiltInPlateRecognitionEvent = plateEventParser?.Parse(videoMotionDetectionEvent);
			// Null when plate recognition is disabled or the text does not parse as a plate event.
			if (cameraBuiltInPlateRecognitionEvent == null)
			{
				return;
			}
			string imageFilePath = plateSearchClient.FindImageFilePath(cameraBuiltInPlateRecognitionEvent.PlateText, cameraBuiltInPlateRecognitionEvent.EventTime);
			// A plate event is sent only when an image file for its plate text and time is found.
			if (string.IsNullOrEmpty(imageFilePath))
			{
				return;
			}
			byte[] imageData = plateSearchClient.DownloadImage(imageFilePath);
			// Rebuilds the event with the downloaded image bytes; all other fields are copied from
			// the parsed event.
			Basic.Device.Analysts.PlateRecognition.CameraBuiltInPlateRecognitionEvent newPlateRecognitionEvent = new Basic.Device.Analysts.PlateRecognition.CameraBuiltInPlateRecognitionEvent(cameraBuiltInPlateRecognitionEvent.PlateText, cameraBuiltInPlateRecognitionEvent.Direction,
				imageData, cameraBuiltInPlateRecognitionEvent.Country, cameraBuiltInPlateRecognitionEvent.LaneNumber, cameraBuiltInPlateRecognitionEvent.EventTime);
			base.SendCameraBuiltInAnalystEvent(newPlateRecognitionEvent);
		}

		private void InitializeMotionDetection()
		{
			// When the version is NotSupported, the method returns early and leaves the flag false
			// and the helper null.
			Axis_VideoMotionDetectionVersion detectionVersion = this.GetVideoMotionDetectionVersion();
			if (detectionVersion == Axis_VideoMotionDetectionVersion.NotSupported)
			{
				return;
			}
			this.isMotionDetectionActive = true;
			switch (detectionVersion)
			{
				// Vmd3 and Vmd4 each get their own helper type, wired to the same motion-detected
				// and motion-stopped callbacks.
				case Axis_VideoMotionDetectionVersion.Vmd3:
					this.detectionHelper = new Axis_VMD3_DetectionHelper(this.conParams, this.OnMotionAreasDetected, this.OnMotionStopped);
					break;
				case Axis_VideoMotionDetectionVersion.Vmd4:
					this.detectionHelper = new Axis_VMD4_DetectionHelper(this.conParams, this.OnMotionAreasDetected, this.OnMotionStopped);
					break;
				default:
					this.isMotionDetectionActive = false;
					break;
			}
			this.detectionHelper.Initialize();
		}

		private void OnIoEventChanged(object sender, EventArgs e)
		{
			this.RaiseIoEvent();
		}

		private void OnInfoTypeChanged(object sender, EventArgs e)
		{
			this.RaiseInfoTypeChanged();
		}

		private Axis_VideoMotionDetectionVersion GetVideoMotionDetectionVersion()
		{
			// A null response throws a ConnectionException, which propagates out of
			// TryStartStreaming.
			var rqStr = CameraHttpClient2.ExecuteGetRequest(cgiCommandExecutor, this.conParams, "/axis-cgi/applications/list.cgi");
			if (rqStr == null)
			{
				throw new ConnectionException("Failed to receive Video Motion Detection application list");
			}

			var videoMotionDetectionVersion = VmdApplicationListParser.ParseVersion(rqStr);
			return videoMotionDetectionVersion;
		}

		/// <summary>
		/// Static, so one executor is shared by every instance.
		/// </summary>
		private static readonly CgiCommandExecutor2 cgiCommandExecutor = new CgiCommandExecutor2(false);

		private CameraIdentity cameraIdentity;

		private DetectionBaseHelper<string, DetectionArea> detectionHelper;
		private bool isMotionDetectionActive = false;

		private CameraMotionMonitor motionMonitor;

		private PlateEventParser3 plateEventParser;
		private PlateSearchClient plateSearchClient;
	}
}
