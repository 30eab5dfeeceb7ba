/*
 * The alias makes the base class AxisAudioReceiveStream, not the AudioReceiveStream declared
 * elsewhere in this document. MicrophoneStream only changes the connection parameters handed to
 * that base. When the sub-stream carries AdditionalParams, a new ConnectionParameters is built
 * from the camera's values, with AdditionalParams as its second argument and a port map holding
 * only port 80.
 */
using AudioReceiveStream = AxisAudioReceiveStream;
using Gardalor.RealTimeFrameProviding;
using System.Collections.Generic;

public class MicrophoneStream : AudioReceiveStream
{
    public MicrophoneStream(ConnectionParameters conParams, SubStreamParameters subParams) 
        : base(GetMicrophoneConnectionParameters(conParams, subParams), subParams)
    {
        
    }

    /// <summary>
    /// Creates connection parameters for microphone reading
    /// </summary>
    /// <param name="camConnectionParameters">Base connection parameters</param>
    /// <param name="subParams">Additional parameters (may include port override)</param>
    /// <returns>Device parameters with port assigned</returns>
    private static ConnectionParameters GetMicrophoneConnectionParameters(ConnectionParameters camConnectionParameters, SubStreamParameters subParams)
    {
        // With no AdditionalParams, the camera parameters are passed through unchanged.
        if (string.IsNullOrEmpty(subParams.AdditionalParams))
        {
            return camConnectionParameters;
        }

        var ports = new Dictionary<int, ExternalNetworkPortInfo>();
        //Copy HTTP parameters
        if (camConnectionParameters.ExternalNetworkPortStorage[80].IsExternallyDefined)
        {
            ports[80] = new ExternalNetworkPortInfo(camConnectionParameters.ExternalNetworkPortStorage[80].PortValue, true);
        }
        else
        {
            ports[80] = new ExternalNetworkPortInfo(80, false);
        }

        // Every value except the second argument and the port map is copied from the camera
        // parameters.
        var micConnParams = new ConnectionParameters(camConnectionParameters.Id,
            subParams.AdditionalParams,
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
            ports,
            camConnectionParameters.PanoramicMode,
            camConnectionParameters.WasherParameters,
            camConnectionParameters.ExternalDeviceinformation,
            camConnectionParameters.SDVideoCorrectionEnabled,
            camConnectionParameters.SDVideoStabilizationEnabled,
            camConnectionParameters.IsIpv6Enabled);

        return micConnParams;
    }
}
