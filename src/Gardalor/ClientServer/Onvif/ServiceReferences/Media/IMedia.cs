namespace Gardalor.ClientServer.Onvif.ServiceReferences.Media
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;


    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName="Media", Namespace="http://www.onvif.org/ver10/media/wsdl", Name="Media2")]
    internal interface IMedia
    {

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetServiceCapabilities")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Capabilities")]
        Capabilities GetServiceCapabilities();

        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoSources")]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "VideoSources")]
        GetVideoSourcesResponse GetVideoSources(GetVideoSourcesRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioSources")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [return: MessageParameter(Name = "AudioSources")]
        GetAudioSourcesResponse GetAudioSources(GetAudioSourcesRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioOutputs")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [return: MessageParameter(Name = "AudioOutputs")]
        GetAudioOutputsResponse GetAudioOutputs(GetAudioOutputsRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/CreateProfile")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Profile")]
        Schema.Profile CreateProfile(string Name, string Token);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetProfile")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Profile")]
        Schema.Profile GetProfile(string ProfileToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetProfiles")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Profiles")]
        GetProfilesResponse GetProfiles(GetProfilesRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/AddVideoEncoderConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void AddVideoEncoderConfiguration(string ProfileToken, string ConfigurationToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/RemoveVideoEncoderConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void RemoveVideoEncoderConfiguration(string ProfileToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/AddVideoSourceConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void AddVideoSourceConfiguration(string ProfileToken, string ConfigurationToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/RemoveVideoSourceConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void RemoveVideoSourceConfiguration(string ProfileToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/AddAudioEncoderConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void AddAudioEncoderConfiguration(string ProfileToken, string ConfigurationToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/RemoveAudioEncoderConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void RemoveAudioEncoderConfiguration(string ProfileToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/AddAudioSourceConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void AddAudioSourceConfiguration(string ProfileToken, string ConfigurationToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/RemoveAudioSourceConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void RemoveAudioSourceConfiguration(string ProfileToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/AddPTZConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void AddPTZConfiguration(string ProfileToken, string ConfigurationToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/RemovePTZConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void RemovePTZConfiguration(string ProfileToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/AddVideoAnalyticsConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void AddVideoAnalyticsConfiguration(string ProfileToken, string ConfigurationToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/RemoveVideoAnalyticsConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void RemoveVideoAnalyticsConfiguration(string ProfileToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/AddMetadataConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void AddMetadataConfiguration(string ProfileToken, string ConfigurationToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/RemoveMetadataConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void RemoveMetadataConfiguration(string ProfileToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/AddAudioOutputConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void AddAudioOutputConfiguration(string ProfileToken, string ConfigurationToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/RemoveAudioOutputConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void RemoveAudioOutputConfiguration(string ProfileToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/AddAudioDecoderConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void AddAudioDecoderConfiguration(string ProfileToken, string ConfigurationToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/RemoveAudioDecoderConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void RemoveAudioDecoderConfiguration(string ProfileToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/DeleteProfile")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void DeleteProfile(string ProfileToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoSourceConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetVideoSourceConfigurationsResponse GetVideoSourceConfigurations(GetVideoSourceConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoEncoderConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetVideoEncoderConfigurationsResponse GetVideoEncoderConfigurations(GetVideoEncoderConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioSourceConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetAudioSourceConfigurationsResponse GetAudioSourceConfigurations(GetAudioSourceConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioEncoderConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetAudioEncoderConfigurationsResponse GetAudioEncoderConfigurations(GetAudioEncoderConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoAnalyticsConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetVideoAnalyticsConfigurationsResponse GetVideoAnalyticsConfigurations(GetVideoAnalyticsConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetMetadataConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetMetadataConfigurationsResponse GetMetadataConfigurations(GetMetadataConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioOutputConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetAudioOutputConfigurationsResponse GetAudioOutputConfigurations(GetAudioOutputConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioDecoderConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetAudioDecoderConfigurationsResponse GetAudioDecoderConfigurations(GetAudioDecoderConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoSourceConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configuration")]
        Schema.VideoSourceConfiguration GetVideoSourceConfiguration(string ConfigurationToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoEncoderConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configuration")]
        Schema.VideoEncoderConfiguration GetVideoEncoderConfiguration(string ConfigurationToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioSourceConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configuration")]
        Schema.AudioSourceConfiguration GetAudioSourceConfiguration(string ConfigurationToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioEncoderConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configuration")]
        Schema.AudioEncoderConfiguration GetAudioEncoderConfiguration(string ConfigurationToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoAnalyticsConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configuration")]
        Schema.VideoAnalyticsConfiguration GetVideoAnalyticsConfiguration(string ConfigurationToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetMetadataConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configuration")]
        Schema.MetadataConfiguration GetMetadataConfiguration(string ConfigurationToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioOutputConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configuration")]
        Schema.AudioOutputConfiguration GetAudioOutputConfiguration(string ConfigurationToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioDecoderConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configuration")]
        Schema.AudioDecoderConfiguration GetAudioDecoderConfiguration(string ConfigurationToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetCompatibleVideoEncoderConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetCompatibleVideoEncoderConfigurationsResponse GetCompatibleVideoEncoderConfigurations(GetCompatibleVideoEncoderConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetCompatibleVideoSourceConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetCompatibleVideoSourceConfigurationsResponse GetCompatibleVideoSourceConfigurations(GetCompatibleVideoSourceConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetCompatibleAudioEncoderConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetCompatibleAudioEncoderConfigurationsResponse GetCompatibleAudioEncoderConfigurations(GetCompatibleAudioEncoderConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetCompatibleAudioSourceConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetCompatibleAudioSourceConfigurationsResponse GetCompatibleAudioSourceConfigurations(GetCompatibleAudioSourceConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetCompatibleVideoAnalyticsConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetCompatibleVideoAnalyticsConfigurationsResponse GetCompatibleVideoAnalyticsConfigurations(GetCompatibleVideoAnalyticsConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetCompatibleMetadataConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetCompatibleMetadataConfigurationsResponse GetCompatibleMetadataConfigurations(GetCompatibleMetadataConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetCompatibleAudioOutputConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetCompatibleAudioOutputConfigurationsResponse GetCompatibleAudioOutputConfigurations(GetCompatibleAudioOutputConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetCompatibleAudioDecoderConfigurations")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configurations")]
        GetCompatibleAudioDecoderConfigurationsResponse GetCompatibleAudioDecoderConfigurations(GetCompatibleAudioDecoderConfigurationsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/SetVideoSourceConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void SetVideoSourceConfiguration(Schema.VideoSourceConfiguration Configuration, bool ForcePersistence);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/SetVideoEncoderConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void SetVideoEncoderConfiguration(Schema.VideoEncoderConfiguration Configuration, bool ForcePersistence);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/SetAudioSourceConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void SetAudioSourceConfiguration(Schema.AudioSourceConfiguration Configuration, bool ForcePersistence);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/SetAudioEncoderConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void SetAudioEncoderConfiguration(Schema.AudioEncoderConfiguration Configuration, bool ForcePersistence);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/SetVideoAnalyticsConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void SetVideoAnalyticsConfiguration(Schema.VideoAnalyticsConfiguration Configuration, bool ForcePersistence);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/SetMetadataConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void SetMetadataConfiguration(Schema.MetadataConfiguration Configuration, bool ForcePersistence);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/SetAudioOutputConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void SetAudioOutputConfiguration(Schema.AudioOutputConfiguration Configuration, bool ForcePersistence);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/SetAudioDecoderConfiguration")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void SetAudioDecoderConfiguration(Schema.AudioDecoderConfiguration Configuration, bool ForcePersistence);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoSourceConfigurationOptions")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Options")]
        Schema.VideoSourceConfigurationOptions GetVideoSourceConfigurationOptions(string ConfigurationToken, string ProfileToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoEncoderConfigurationOptions")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Options")]
        Schema.VideoEncoderConfigurationOptions GetVideoEncoderConfigurationOptions(string ConfigurationToken, string ProfileToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioSourceConfigurationOptions")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Options")]
        Schema.AudioSourceConfigurationOptions GetAudioSourceConfigurationOptions(string ConfigurationToken, string ProfileToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioEncoderConfigurationOptions")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Options")]
        Schema.AudioEncoderConfigurationOptions GetAudioEncoderConfigurationOptions(string ConfigurationToken, string ProfileToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetMetadataConfigurationOptions")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Options")]
        Schema.MetadataConfigurationOptions GetMetadataConfigurationOptions(string ConfigurationToken, string ProfileToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioOutputConfigurationOptions")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Options")]
        Schema.AudioOutputConfigurationOptions GetAudioOutputConfigurationOptions(string ConfigurationToken, string ProfileToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioDecoderConfigurationOptions")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Options")]
        Schema.AudioDecoderConfigurationOptions GetAudioDecoderConfigurationOptions(string ConfigurationToken, string ProfileToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetGuaranteedNumberOfVideoEncoderInstances")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "TotalNumber")]
        int GetGuaranteedNumberOfVideoEncoderInstances(out int JPEG, out int H264, out int MPEG4, string ConfigurationToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetStreamUri")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "MediaUri")]
        Schema.MediaUri GetStreamUri(Schema.StreamSetup StreamSetup, string ProfileToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/StartMulticastStreaming")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void StartMulticastStreaming(string ProfileToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/StopMulticastStreaming")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void StopMulticastStreaming(string ProfileToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/SetSynchronizationPoint")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void SetSynchronizationPoint(string ProfileToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetSnapshotUri")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "MediaUri")]
        Schema.MediaUri GetSnapshotUri(string ProfileToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoSourceModes")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "VideoSourceModes")]
        GetVideoSourceModesResponse GetVideoSourceModes(GetVideoSourceModesRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/SetVideoSourceMode")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Reboot")]
        bool SetVideoSourceMode(string VideoSourceToken, string VideoSourceModeToken);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetOSDs")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "OSDs")]
        GetOSDsResponse GetOSDs(GetOSDsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetOSD")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "OSD")]
        GetOSDResponse GetOSD(GetOSDRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetOSDOptions")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "OSDOptions")]
        GetOSDOptionsResponse GetOSDOptions(GetOSDOptionsRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/SetOSD")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        SetOSDResponse SetOSD(SetOSDRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/CreateOSD")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "OSDToken")]
        CreateOSDResponse CreateOSD(CreateOSDRequest request);
        
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/DeleteOSD")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.DeviceEntity))]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        DeleteOSDResponse DeleteOSD(DeleteOSDRequest request);
    }
}
