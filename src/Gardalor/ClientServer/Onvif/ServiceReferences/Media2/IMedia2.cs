namespace Gardalor.ClientServer.Onvif.ServiceReferences.Media2 {
    
    
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", ConfigurationName="Media2", Name="Media2")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    internal interface IMedia2 {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetServiceCapabilities")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Capabilities")]
        Capabilities2 GetServiceCapabilities();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/CreateProfile")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Token")]
        CreateProfileResponse CreateProfile(CreateProfileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetProfiles")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Profiles")]
        GetProfilesResponse1 GetProfiles(GetProfilesRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/AddConfiguration")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        AddConfigurationResponse AddConfiguration(AddConfigurationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/RemoveConfiguration")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        RemoveConfigurationResponse RemoveConfiguration(RemoveConfigurationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/DeleteProfile")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void DeleteProfile(string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetVideoSourceConfigurations")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Configurations")]
        GetVideoSourceConfigurationsResponse1 GetVideoSourceConfigurations(GetVideoSourceConfigurationsRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetVideoEncoderConfigurations")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Configurations")]
        GetVideoEncoderConfigurationsResponse1 GetVideoEncoderConfigurations(GetVideoEncoderConfigurationsRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetAudioSourceConfigurations")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Configurations")]
        GetAudioSourceConfigurationsResponse1 GetAudioSourceConfigurations(GetAudioSourceConfigurationsRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetAudioEncoderConfigurations")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Configurations")]
        GetAudioEncoderConfigurationsResponse1 GetAudioEncoderConfigurations(GetAudioEncoderConfigurationsRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetAnalyticsConfigurations")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Configurations")]
        GetAnalyticsConfigurationsResponse GetAnalyticsConfigurations(GetAnalyticsConfigurationsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetMetadataConfigurations")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Configurations")]
        GetMetadataConfigurationsResponse1 GetMetadataConfigurations(GetMetadataConfigurationsRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetAudioOutputConfigurations")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Configurations")]
        GetAudioOutputConfigurationsResponse1 GetAudioOutputConfigurations(GetAudioOutputConfigurationsRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetAudioDecoderConfigurations")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Configurations")]
        GetAudioDecoderConfigurationsResponse1 GetAudioDecoderConfigurations(GetAudioDecoderConfigurationsRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/SetVideoSourceConfiguration")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void SetVideoSourceConfiguration(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.VideoSourceConfiguration Configuration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/SetVideoEncoderConfiguration")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void SetVideoEncoderConfiguration(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.VideoEncoder2Configuration Configuration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/SetAudioSourceConfiguration")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void SetAudioSourceConfiguration(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioSourceConfiguration Configuration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/SetAudioEncoderConfiguration")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void SetAudioEncoderConfiguration(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioEncoder2Configuration Configuration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/SetMetadataConfiguration")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void SetMetadataConfiguration(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.MetadataConfiguration Configuration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/SetAudioOutputConfiguration")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void SetAudioOutputConfiguration(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioOutputConfiguration Configuration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/SetAudioDecoderConfiguration")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void SetAudioDecoderConfiguration(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioDecoderConfiguration Configuration);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetVideoSourceConfigurationOptions")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Options")]
        Gardalor.ClientServer.Onvif.ServiceReferences.Schema.VideoSourceConfigurationOptions GetVideoSourceConfigurationOptions(string ConfigurationToken, string ProfileToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetVideoEncoderConfigurationOptions")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Options")]
        GetVideoEncoderConfigurationOptionsResponse GetVideoEncoderConfigurationOptions(GetVideoEncoderConfigurationOptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetAudioSourceConfigurationOptions")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Options")]
        Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioSourceConfigurationOptions GetAudioSourceConfigurationOptions(string ConfigurationToken, string ProfileToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetAudioEncoderConfigurationOptions")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Options")]
        GetAudioEncoderConfigurationOptionsResponse GetAudioEncoderConfigurationOptions(GetAudioEncoderConfigurationOptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetMetadataConfigurationOptions")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Options")]
        Gardalor.ClientServer.Onvif.ServiceReferences.Schema.MetadataConfigurationOptions GetMetadataConfigurationOptions(string ConfigurationToken, string ProfileToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetAudioOutputConfigurationOptions")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Options")]
        Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioOutputConfigurationOptions GetAudioOutputConfigurationOptions(string ConfigurationToken, string ProfileToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetAudioDecoderConfigurationOptions")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Options")]
        GetAudioDecoderConfigurationOptionsResponse GetAudioDecoderConfigurationOptions(GetAudioDecoderConfigurationOptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetVideoEncoderInstances")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Info")]
        EncoderInstanceInfo GetVideoEncoderInstances(string ConfigurationToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetStreamUri")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Uri")]
        GetStreamUriResponse GetStreamUri(GetStreamUriRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/StartMulticastStreaming")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void StartMulticastStreaming(string ProfileToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/StopMulticastStreaming")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void StopMulticastStreaming(string ProfileToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/SetSynchronizationPoint")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void SetSynchronizationPoint(string ProfileToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetSnapshotUri")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Uri")]
        GetSnapshotUriResponse GetSnapshotUri(GetSnapshotUriRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetVideoSourceModes")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="VideoSourceModes")]
        GetVideoSourceModesResponse1 GetVideoSourceModes(GetVideoSourceModesRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/SetVideoSourceMode")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Reboot")]
        bool SetVideoSourceMode(string VideoSourceToken, string VideoSourceModeToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetOSDs")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="OSDs")]
        GetOSDsResponse1 GetOSDs(GetOSDsRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetOSDOptions")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="OSDOptions")]
        Gardalor.ClientServer.Onvif.ServiceReferences.Schema.OSDConfigurationOptions GetOSDOptions(string ConfigurationToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/SetOSD")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void SetOSD(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.OSDConfiguration OSD);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/CreateOSD")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="OSDToken")]
        string CreateOSD(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.OSDConfiguration OSD);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/DeleteOSD")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void DeleteOSD(string OSDToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetMasks")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Masks")]
        GetMasksResponse GetMasks(GetMasksRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/GetMaskOptions")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Options")]
        MaskOptions GetMaskOptions(string ConfigurationToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/SetMask")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void SetMask(Mask Mask);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/CreateMask")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Token")]
        string CreateMask(Mask Mask);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/media/wsdl/DeleteMask")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.DeviceEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        void DeleteMask(string Token);
    }
}
