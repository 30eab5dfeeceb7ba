/*
 * Answers ONVIF media service requests by handing every data query to one BaseMediaProvider, which
 * is built in the constructor from the channel configuration reader and three helper services.
 * List queries turn the provider's sequence into an array and wrap it in the matching response
 * object. Single lookups by token pass the token straight through and return the provider's object
 * as is. GetStreamUri first rejects multicast or UDP stream setups, then asks the provider for a
 * URI for the profile and wraps it in a MediaUri with a zero timeout. The provider is the only
 * state, and every call on an instance shares it.
 */
using System;
using System.Linq;
using Common;
using Gardalor.Config;
using Gardalor.ClientServer.Onvif.ServiceReferences.Schema;

namespace Gardalor.ClientServer.Onvif.ServiceReferences.Media
{
    internal class OnvifMediaService : IMedia
    {
        /// <summary>
        /// Sole holder of media data for this service; readonly and assigned once in the
        /// constructor, so every answering method reads through the same provider instance.
        /// </summary>
        private readonly BaseMediaProvider _baseMediaProvider;

        /// <summary>
        /// None of the four dependencies is stored here; each is passed positionally into the
        /// provider, so their order in that call must match the provider's constructor. Note the
        /// OnvifCompatibilityService arrives under the parameter name rtspSpecificInfoProvider.
        /// </summary>
        public OnvifMediaService(IChannelsConfigReader channelsConfigReader,
            OnvifCompatibilityService rtspSpecificInfoProvider, OnvifStreamStatisticsProvider streamStatisticsProvider,
            OnvifObjectsGenerator onvifObjectsGenerator)
        {
            _baseMediaProvider = new BaseMediaProvider(channelsConfigReader, rtspSpecificInfoProvider, streamStatisticsProvider, onvifObjectsGenerator);
        }

        public static string BuildMediaServiceUrl(string c) => String.Format("{0}{1}", c, "/onvif/media");

        #region Implementation of IMedia

        /// <summary>
        /// The request object is not read; every caller gets the full set of video sources the
        /// provider reports.
        /// </summary>
        public GetVideoSourcesResponse GetVideoSources(GetVideoSourcesRequest request)
        {
            // ToArray enumerates the provider's sequence once at call time, so the response holds
            // a fixed snapshot. An empty sequence yields an empty array rather than null, and a
            // null sequence makes ToArray throw ArgumentNullException.
            var vsArr = _baseMediaProvider.GetBaseVideoSources().ToArray();

            return new GetVideoSourcesResponse()
            {
                VideoSources = vsArr
            };
        }

        /// <summary>
        /// The request is ignored, as with video sources; the provider decides which audio sources
        /// exist.
        /// </summary>
        public GetAudioSourcesResponse GetAudioSources(GetAudioSourcesRequest request)
        {
            // Materialized into an array for the response's array property; the empty and null
            // cases behave as for video sources.
            var asArr = _baseMediaProvider.GetBaseAudioSources().ToArray();

            return new GetAudioSourcesResponse()
            {
                AudioSources = asArr
            };
        }

        /// <summary>
        /// Returns every profile the provider builds; the request carries no filter that is applied
        /// here.
        /// </summary>
        public GetProfilesResponse GetProfiles(GetProfilesRequest request)
        {
            // Snapshot of the provider's profiles taken at call time; tokens in these profiles are
            // what GetProfile, GetStreamUri and the configuration lookups below expect back.
            var pArr = _baseMediaProvider.GetBaseProfiles().ToArray();

            return new GetProfilesResponse()
            {
                Profiles = pArr
            };
        }

        /// <summary>
        /// Token passed through unchanged; whether an unknown, empty or null token yields null or
        /// an exception is decided entirely by the provider.
        /// </summary>
        public Profile GetProfile(string profileToken) => _baseMediaProvider.GetBaseProfile(profileToken);

        /// <summary>
        /// Lookup by configuration token, not profile token; any missing-token behaviour comes from
        /// the provider.
        /// </summary>
        public VideoSourceConfiguration GetVideoSourceConfiguration(string configurationToken)
            => _baseMediaProvider.GetBaseVideoSourceConfiguration(configurationToken);

        /// <summary>
        /// Same pass-through pattern as the video source lookup, keyed by the encoder
        /// configuration's token.
        /// </summary>
        public VideoEncoderConfiguration GetVideoEncoderConfiguration(string configurationToken)
            => _baseMediaProvider.GetBaseVideoEncoderConfiguration(configurationToken);

        /// <summary>
        /// Delegates the audio source configuration lookup; no validation of the token happens in
        /// this class.
        /// </summary>
        public AudioSourceConfiguration GetAudioSourceConfiguration(string configurationToken)
            => _baseMediaProvider.GetBaseAudioSourceConfiguration(configurationToken);

        /// <summary>
        /// Delegates the audio encoder configuration lookup by token, returning the provider's
        /// object as is.
        /// </summary>
        public AudioEncoderConfiguration GetAudioEncoderConfiguration(string configurationToken)
            => _baseMediaProvider.GetBaseAudioEncoderConfiguration(configurationToken);

        public MediaUri GetStreamUri(StreamSetup streamSetup, string profileToken)
        {
            // The null-conditional operators turn a missing streamSetup or Transport into
            // comparisons with null, which are false, so such requests are accepted and get the
            // default URI. Only an RTPMulticast stream type or a UDP transport protocol is
            // rejected; for example, a unicast stream over TCP or HTTP passes. The
            // ArgumentException is raised before the provider is consulted.
            if (streamSetup?.Stream == StreamType.RTPMulticast || streamSetup?.Transport?.Protocol == TransportProtocol.UDP)
                throw new ArgumentException("Requested RTSP stream parameters not supported");

            // The URI depends only on the profile token; the accepted streamSetup values do not
            // change which URI is produced.
            var uri = _baseMediaProvider.GetStreamUriForHost(profileToken);

            // Timeout "PT0S" is an ISO 8601 / xs:duration of zero seconds, sent with every URI
            // this method returns.
            return new MediaUri()
            {
                Uri = uri,
                Timeout = "PT0S"
            };
        }

        public void SetSynchronizationPoint(string profileToken)
        {
        }

        public Capabilities GetServiceCapabilities()
        {
            throw new NotImplementedException("GetServiceCapabilities");
        }

        public GetAudioOutputsResponse GetAudioOutputs(GetAudioOutputsRequest request)
        {
            throw new NotImplementedException("GetAudioOutputs");
        }

        public Profile CreateProfile(string name, string token)
        {
            throw new NotImplementedException("CreateProfile");
        }

        public void AddVideoEncoderConfiguration(string profileToken, string configurationToken)
        {
            throw new NotImplementedException("AddVideoEncoderConfiguration");
        }

        public void RemoveVideoEncoderConfiguration(string profileToken)
        {
            throw new NotImplementedException("RemoveVideoEncoderConfiguration");
        }

        public void AddVideoSourceConfiguration(string profileToken, string configurationToken)
        {
            throw new NotImplementedException("AddVideoSourceConfiguration");
        }

        public void RemoveVideoSourceConfiguration(string profileToken)
        {
            throw new NotImplementedException("RemoveVideoSourceConfiguration");
        }

        public void AddAudioEncoderConfiguration(string profileToken, string configurationToken)
        {
            throw new NotImplementedException("AddAudioEncoderConfiguration");
        }

        public void RemoveAudioEncoderConfiguration(string profileToken)
        {
            throw new NotImplementedException("RemoveAudioEncoderConfiguration");
        }

        public void AddAudioSourceConfiguration(string profileToken, string configurationToken)
        {
            throw new NotImplementedException("AddAudioSourceConfiguration");
        }

        public void RemoveAudioSourceConfiguration(string profileToken)
        {
            throw new NotImplementedException("RemoveAudioSourceConfiguration");
        }

        public void AddPTZConfiguration(string profileToken, string configurationToken)
        {
            throw new NotImplementedException("AddPTZConfiguration");
        }

        public void RemovePTZConfiguration(string profileToken)
        {
            throw new NotImplementedException("RemovePTZConfiguration");
        }

        public void AddVideoAnalyticsConfiguration(string profileToken, string configurationToken)
        {
            throw new NotImplementedException("AddVideoAnalyticsConfiguration");
        }

        public void RemoveVideoAnalyticsConfiguration(string profileToken)
        {
            throw new NotImplementedException("RemoveVideoAnalyticsConfiguration");
        }

        public void AddMetadataConfiguration(string profileToken, string configurationToken)
        {
            throw new NotImplementedException("AddMetadataConfiguration");
        }

        public void RemoveMetadataConfiguration(string profileToken)
        {
            throw new NotImplementedException("RemoveMetadataConfiguration");
        }

        public void AddAudioOutputConfiguration(string profileToken, string configurationToken)
        {
            throw new NotImplementedException("AddAudioOutputConfiguration");
        }

        public void RemoveAudioOutputConfiguration(string profileToken)
        {
            throw new NotImplementedException("RemoveAudioOutputConfiguration");
        }

        public void AddAudioDecoderConfiguration(string profileToken, string configurationToken)
        {
            throw new NotImplementedException("AddAudioDecoderConfiguration");
        }

        public void RemoveAudioDecoderConfiguration(string profileToken)
        {
            throw new NotImplementedException("RemoveAudioDecoderConfiguration");
        }

        public void DeleteProfile(string profileToken)
        {
            throw new NotImplementedException("DeleteProfile");
        }

        public GetVideoSourceConfigurationsResponse GetVideoSourceConfigurations(GetVideoSourceConfigurationsRequest request)
        {
            throw new NotImplementedException("GetVideoSourceConfigurations");
        }

        public GetVideoEncoderConfigurationsResponse GetVideoEncoderConfigurations(GetVideoEncoderConfigurationsRequest request)
        {
            throw new NotImplementedException("GetVideoEncoderConfigurations");
        }

        public GetAudioSourceConfigurationsResponse GetAudioSourceConfigurations(GetAudioSourceConfigurationsRequest request)
        {
            throw new NotImplementedException("GetAudioSourceConfigurations");
        }

        public GetAudioEncoderConfigurationsResponse GetAudioEncoderConfigurations(GetAudioEncoderConfigurationsRequest request)
        {
            throw new NotImplementedException("GetAudioEncoderConfigurations");
        }

        public GetVideoAnalyticsConfigurationsResponse GetVideoAnalyticsConfigurations(GetVideoAnalyticsConfigurationsRequest request)
        {
            throw new NotImplementedException("GetVideoAnalyticsConfigurations");
        }

        public GetMetadataConfigurationsResponse GetMetadataConfigurations(GetMetadataConfigurationsRequest request)
        {
            throw new NotImplementedException("GetMetadataConfigurations");
        }

        public GetAudioOutputConfigurationsResponse GetAudioOutputConfigurations(GetAudioOutputConfigurationsRequest request)
        {
            throw new NotImplementedException("GetAudioOutputConfigurations");
        }

        public GetAudioDecoderConfigurationsResponse GetAudioDecoderConfigurations(GetAudioDecoderConfigurationsRequest request)
        {
            throw new NotImplementedException("GetAudioDecoderConfigurations");
        }

        public VideoAnalyticsConfiguration GetVideoAnalyticsConfiguration(string configurationToken)
        {
            throw new NotImplementedException("GetVideoAnalyticsConfiguration");
        }

        public MetadataConfiguration GetMetadataConfiguration(string configurationToken)
        {
            throw new NotImplementedException("GetMetadataConfiguration");
        }

        public AudioOutputConfiguration GetAudioOutputConfiguration(string configurationToken)
        {
            throw new NotImplementedException("GetAudioOutputConfiguration");
        }

        public AudioDecoderConfiguration GetAudioDecoderConfiguration(string configurationToken)
        {
            throw new NotImplementedException("GetAudioDecoderConfiguration");
        }

        public GetCompatibleVideoEncoderConfigurationsResponse GetCompatibleVideoEncoderConfigurations(GetCompatibleVideoEncoderConfigurationsRequest request)
        {
            throw new NotImplementedException("GetCompatibleVideoEncoderConfigurations");
        }

        public GetCompatibleVideoSourceConfigurationsResponse GetCompatibleVideoSourceConfigurations(GetCompatibleVideoSourceConfigurationsRequest request)
        {
            throw new NotImplementedException("GetCompatibleVideoSourceConfigurations");
        }

        public GetCompatibleAudioEncoderConfigurationsResponse GetCompatibleAudioEncoderConfigurations(GetCompatibleAudioEncoderConfigurationsRequest request)
        {
            throw new NotImplementedException("GetCompatibleAudioEncoderConfigurations");
        }

        public GetCompatibleAudioSourceConfigurationsResponse GetCompatibleAudioSourceConfigurations(GetCompatibleAudioSourceConfigurationsRequest request)
        {
            throw new NotImplementedException("GetCompatibleAudioSourceConfigurations");
        }

        public GetCompatibleVideoAnalyticsConfigurationsResponse GetCompatibleVideoAnalyticsConfigurations(GetCompatibleVideoAnalyticsConfigurationsRequest request)
        {
            throw new NotImplementedException("GetCompatibleVideoAnalyticsConfigurations");
        }

        public GetCompatibleMetadataConfigurationsResponse GetCompatibleMetadataConfigurations(GetCompatibleMetadataConfigurationsRequest request)
        {
            throw new NotImplementedException("GetCompatibleMetadataConfigurations");
        }

        public GetCompatibleAudioOutputConfigurationsResponse GetCompatibleAudioOutputConfigurations(GetCompatibleAudioOutputConfigurationsRequest request)
        {
            throw new NotImplementedException("GetCompatibleAudioOutputConfigurations");
        }

        public GetCompatibleAudioDecoderConfigurationsResponse GetCompatibleAudioDecoderConfigurations(GetCompatibleAudioDecoderConfigurationsRequest request)
        {
            throw new NotImplementedException("GetCompatibleAudioDecoderConfigurations");
        }

        public void SetVideoSourceConfiguration(VideoSourceConfiguration configuration, bool forcePersistence)
        {
            throw new NotImplementedException("SetVideoSourceConfiguration");
        }

        public void SetVideoEncoderConfiguration(VideoEncoderConfiguration configuration, bool forcePersistence)
        {
            throw new NotImplementedException("SetVideoEncoderConfiguration");
        }

        public void SetAudioSourceConfiguration(AudioSourceConfiguration configuration, bool forcePersistence)
        {
            throw new NotImplementedException("SetAudioSourceConfiguration");
        }

        public void SetAudioEncoderConfiguration(AudioEncoderConfiguration configuration, bool forcePersistence)
        {
            throw new NotImplementedException("SetAudioEncoderConfiguration");
        }

        public void SetVideoAnalyticsConfiguration(VideoAnalyticsConfiguration configuration, bool forcePersistence)
        {
            throw new NotImplementedException("SetVideoAnalyticsConfiguration");
        }

        public void SetMetadataConfiguration(MetadataConfiguration configuration, bool forcePersistence)
        {
            throw new NotImplementedException("SetMetadataConfiguration");
        }

        public void SetAudioOutputConfiguration(AudioOutputConfiguration configuration, bool forcePersistence)
        {
            throw new NotImplementedException("SetAudioOutputConfiguration");
        }

        public void SetAudioDecoderConfiguration(AudioDecoderConfiguration configuration, bool forcePersistence)
        {
            throw new NotImplementedException("SetAudioDecoderConfiguration");
        }

        public VideoSourceConfigurationOptions GetVideoSourceConfigurationOptions(string configurationToken, string profileToken)
        {
            throw new NotImplementedException("GetVideoSourceConfigurationOptions");
        }

        public VideoEncoderConfigurationOptions GetVideoEncoderConfigurationOptions(string configurationToken, string profileToken)
        {
            throw new NotImplementedException("GetVideoEncoderConfigurationOptions");
        }

        public AudioSourceConfigurationOptions GetAudioSourceConfigurationOptions(string configurationToken, string profileToken)
        {
            throw new NotImplementedException("GetAudioSourceConfigurationOptions");
        }

        public AudioEncoderConfigurationOptions GetAudioEncoderConfigurationOptions(string configurationToken, string profileToken)
        {
            throw new NotImplementedException("GetAudioEncoderConfigurationOptions");
        }

        public MetadataConfigurationOptions GetMetadataConfigurationOptions(string configurationToken, string profileToken)
        {
            throw new NotImplementedException("GetMetadataConfigurationOptions");
        }

        public AudioOutputConfigurationOptions GetAudioOutputConfigurationOptions(string configurationToken, string profileToken)
        {
            throw new NotImplementedException("GetAudioOutputConfigurationOptions");
        }

        public AudioDecoderConfigurationOptions GetAudioDecoderConfigurationOptions(string configurationToken, string profileToken)
        {
            throw new NotImplementedException("GetAudioDecoderConfigurationOptions");
        }

        public int GetGuaranteedNumberOfVideoEncoderInstances(out int JPEG, out int H264, out int MPEG4, string ConfigurationToken)
        {
            throw new NotImplementedException("GetGuaranteedNumberOfVideoEncoderInstances");
        }

        public void StartMulticastStreaming(string profileToken)
        {
            throw new NotImplementedException("StartMulticastStreaming");
        }

        public void StopMulticastStreaming(string profileToken)
        {
            throw new NotImplementedException("StopMulticastStreaming");
        }

        public MediaUri GetSnapshotUri(string profileToken)
        {
            throw new NotImplementedException("GetSnapshotUri");
        }

        public GetVideoSourceModesResponse GetVideoSourceModes(GetVideoSourceModesRequest request)
        {
            throw new NotImplementedException("GetVideoSourceModes");
        }

        public bool SetVideoSourceMode(string videoSourceToken, string videoSourceModeToken)
        {
            throw new NotImplementedException("SetVideoSourceMode");
        }

        public GetOSDsResponse GetOSDs(GetOSDsRequest request)
        {
            throw new NotImplementedException("GetOSDs");
        }

        public GetOSDResponse GetOSD(GetOSDRequest request)
        {
            throw new NotImplementedException("GetOSD");
        }

        public GetOSDOptionsResponse GetOSDOptions(GetOSDOptionsRequest request)
        {
            throw new NotImplementedException("GetOSDOptions");
        }

        public SetOSDResponse SetOSD(SetOSDRequest request)
        {
            throw new NotImplementedException("SetOSD");
        }

        public CreateOSDResponse CreateOSD(CreateOSDRequest request)
        {
            throw new NotImplementedException("CreateOSD");
        }

        public DeleteOSDResponse DeleteOSD(DeleteOSDRequest request)
        {
            throw new NotImplementedException("DeleteOSD");
        }

        #endregion
    }
}
