/*
 * Audio receive stream that can be pointed at a separate microphone device. When the sub-stream's
 * AdditionalParams is set, the camera's connection parameters are copied with the host replaced by
 * that value. The port storage is replaced by one holding only port 80. The rewritten parameters
 * go to AudioReceiveStream, so the audio request is sent to the microphone host.
 */
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts;
using Basic.Parsing.TransportLevel.Custom;

namespace MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.RtspPrimariesProcessing
{
	public class HttpMicrophoneStream : AudioReceiveStream
	{
		public HttpMicrophoneStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(GetMicrophoneConnectionParameters(conParams, subParams), subParams)
		{
		}

		private static ConnectionParameters GetMicrophoneConnectionParameters(ConnectionParameters camConnectionParameters, SubStreamParameters subParams)
		{
			// With no additional parameters, the camera's own parameters are used unchanged.
			if (string.IsNullOrEmpty(subParams.AdditionalParams))
			{
				return camConnectionParameters;
			}

			// The new storage holds only key 80, so any other external port mappings of the camera
			// are not carried over.
			var externalNetworkPortStorageForMicrophone = new Dictionary<int, ExternalNetworkPortInfo>();
			// An external mapping is kept with its value; for example, a camera mapping of 80 to
			// 8080 makes the microphone use 8080 marked as external. Otherwise plain 80 is used,
			// marked as not external.
			if (camConnectionParameters.ExternalNetworkPortStorage[80].IsExternallyDefined)
			{
				externalNetworkPortStorageForMicrophone[80] = new ExternalNetworkPortInfo(camConnectionParameters.ExternalNetworkPortStorage[80].PortValue, true);
			}
			else
			{
				externalNetworkPortStorageForMicrophone[80] = new ExternalNetworkPortInfo(80, false);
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
