/*
 * Opens an audio-only RTSP stream, using TCP only with reconnect enabled. When the sub-stream's
 * AdditionalParams is set, the connection parameters passed to the base are rebuilt for that host.
 * The rebuilt port storage holds only port 554. The CameraIdentity used for the stream index and
 * path is built from the caller's conParams, not from the rewritten parameters given to the base.
 */
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Security;

using Basic.Exceptions;
using Basic.Helpers;
using Basic.Storage;
using Basic.Protocols.RtspRtp.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Parsing.TransportLevel.Custom;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;

namespace MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.RtspPrimariesProcessing
{
	public class RtspPrimaryStream : CameraStreamBase
	{
		private readonly CameraIdentity cameraIdentity;

		public RtspPrimaryStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(GetMicrophoneConnectionParameters(conParams, subParams), subParams)
		{
			// The RTSP connection is attempted over TCP only.
			PlayerRegistry.SetConnectionOrder(RtspProtocolConnectionOrder.TryTcpOnly);
			PlayerRegistry.SetReconnectEnabled(true);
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
			// Audio is requested regardless of the sound, motion detection or I/O settings.
			return NetworkStreamType.Audio;
		}

		private static ConnectionParameters GetMicrophoneConnectionParameters(ConnectionParameters camConnectionParameters, SubStreamParameters subParams)
		{
			// With no additional parameters, the camera's own parameters are used unchanged.
			if (string.IsNullOrEmpty(subParams.AdditionalParams))
			{
				return camConnectionParameters;
			}

			// Only key 554 is stored, so any other external port mappings are not carried over.
			var externalNetworkPortStorageForMicrophone = new Dictionary<int, ExternalNetworkPortInfo>();
			// For example, a camera with 554 mapped externally to 10554 makes the stream use 10554
			// marked as external; otherwise 554 is used, marked as not external.
			if (camConnectionParameters.ExternalNetworkPortStorage[554].IsExternallyDefined)
			{
				externalNetworkPortStorageForMicrophone[554] = new ExternalNetworkPortInfo(camConnectionParameters.ExternalNetworkPortStorage[554].PortValue, true);
			}
			else
			{
				externalNetworkPortStorageForMicrophone[554] = new ExternalNetworkPortInfo(554, false);
			}

			var conParamsMic = new ConnectionParameters(
				camConnectionParameters.Id,
				subParams.AdditionalParams, // Nominal subParams contain an ip-address
				camConnectionParameters.ChannelNum,
				camConnectionParameters.DevTypeId,
				camConnectionParameters.IsMultiChannelServer,
				camConnectionParameters.IsNarrow,
				camConnectionParameters.IsSoundOn,
				camConnectionParameters.IsTransmitSoundOn,
				camConnectionParameters.Login,
				camConnectionParameters.Password,
				camConnectionParameters.IsCamMDEnabled,
				camConnectionParameters.IsPTZ,
				camConnectionParameters.IsIOProcessingOn,
				camConnectionParameters.IsUseHttpProxyServer,
				externalNetworkPortStorageForMicrophone,
				camConnectionParameters.PanoramicMode,
				camConnectionParameters.WasherParameters,
				camConnectionParameters.ExternalDeviceinformation,
				camConnectionParameters.SDVideoCorrectionEnabled,
				camConnectionParameters.SDVideoStabilizationEnabled,
				camConnectionParameters.IsIpv6Enabled);

			return conParamsMic;
		}
	}
}
