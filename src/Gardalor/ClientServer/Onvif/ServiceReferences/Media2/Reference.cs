namespace Gardalor.ClientServer.Onvif.ServiceReferences.Media2 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAudioSourceConfigurationsResponse", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    internal class GetAudioSourceConfigurationsResponse1 {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Configurations")]
        public Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioSourceConfiguration[] Configurations;
        
        public GetAudioSourceConfigurationsResponse1() {
        }
        
        public GetAudioSourceConfigurationsResponse1(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioSourceConfiguration[] Configurations) {
            this.Configurations = Configurations;
        }
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAudioEncoderConfigurationsResponse", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    internal class GetAudioEncoderConfigurationsResponse1 {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Configurations")]
        public Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioEncoder2Configuration[] Configurations;
        
        public GetAudioEncoderConfigurationsResponse1() {
        }
        
        public GetAudioEncoderConfigurationsResponse1(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioEncoder2Configuration[] Configurations) {
            this.Configurations = Configurations;
        }
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAnalyticsConfigurationsResponse", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    internal class GetAnalyticsConfigurationsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Configurations")]
        public Gardalor.ClientServer.Onvif.ServiceReferences.Schema.VideoAnalyticsConfiguration[] Configurations;
        
        public GetAnalyticsConfigurationsResponse() {
        }
        
        public GetAnalyticsConfigurationsResponse(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.VideoAnalyticsConfiguration[] Configurations) {
            this.Configurations = Configurations;
        }
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetMetadataConfigurationsResponse", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    internal class GetMetadataConfigurationsResponse1 {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Configurations")]
        public Gardalor.ClientServer.Onvif.ServiceReferences.Schema.MetadataConfiguration[] Configurations;
        
        public GetMetadataConfigurationsResponse1() {
        }
        
        public GetMetadataConfigurationsResponse1(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.MetadataConfiguration[] Configurations) {
            this.Configurations = Configurations;
        }
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAudioOutputConfigurationsResponse", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    internal class GetAudioOutputConfigurationsResponse1 {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Configurations")]
        public Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioOutputConfiguration[] Configurations;
        
        public GetAudioOutputConfigurationsResponse1() {
        }
        
        public GetAudioOutputConfigurationsResponse1(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioOutputConfiguration[] Configurations) {
            this.Configurations = Configurations;
        }
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAudioDecoderConfigurationsResponse", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    internal class GetAudioDecoderConfigurationsResponse1 {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Configurations")]
        public Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioDecoderConfiguration[] Configurations;
        
        public GetAudioDecoderConfigurationsResponse1() {
        }
        
        public GetAudioDecoderConfigurationsResponse1(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioDecoderConfiguration[] Configurations) {
            this.Configurations = Configurations;
        }
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVideoEncoderConfigurationOptionsResponse", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    internal class GetVideoEncoderConfigurationOptionsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Options")]
        public Gardalor.ClientServer.Onvif.ServiceReferences.Schema.VideoEncoder2ConfigurationOptions[] Options;
        
        public GetVideoEncoderConfigurationOptionsResponse() {
        }
        
        public GetVideoEncoderConfigurationOptionsResponse(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.VideoEncoder2ConfigurationOptions[] Options) {
            this.Options = Options;
        }
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAudioEncoderConfigurationOptionsResponse", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    internal class GetAudioEncoderConfigurationOptionsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Options")]
        public Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioEncoder2ConfigurationOptions[] Options;
        
        public GetAudioEncoderConfigurationOptionsResponse() {
        }
        
        public GetAudioEncoderConfigurationOptionsResponse(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioEncoder2ConfigurationOptions[] Options) {
            this.Options = Options;
        }
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAudioDecoderConfigurationOptionsResponse", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    internal class GetAudioDecoderConfigurationOptionsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Options")]
        public Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioEncoder2ConfigurationOptions[] Options;
        
        public GetAudioDecoderConfigurationOptionsResponse() {
        }
        
        public GetAudioDecoderConfigurationOptionsResponse(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.AudioEncoder2ConfigurationOptions[] Options) {
            this.Options = Options;
        }
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetStreamUriResponse", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    internal class GetStreamUriResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string Uri;
        
        public GetStreamUriResponse() {
        }
        
        public GetStreamUriResponse(string Uri) {
            this.Uri = Uri;
        }
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetSnapshotUriResponse", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    internal class GetSnapshotUriResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string Uri;
        
        public GetSnapshotUriResponse() {
        }
        
        public GetSnapshotUriResponse(string Uri) {
            this.Uri = Uri;
        }
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVideoSourceModesResponse", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    internal class GetVideoSourceModesResponse1 {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("VideoSourceModes")]
        public VideoSourceMode1[] VideoSourceModes;
        
        public GetVideoSourceModesResponse1() {
        }
        
        public GetVideoSourceModesResponse1(VideoSourceMode1[] VideoSourceModes) {
            this.VideoSourceModes = VideoSourceModes;
        }
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOSDs", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    internal class GetOSDsRequest1 {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        public string OSDToken;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=1)]
        public string ConfigurationToken;
        
        public GetOSDsRequest1() {
        }
        
        public GetOSDsRequest1(string OSDToken, string ConfigurationToken) {
            this.OSDToken = OSDToken;
            this.ConfigurationToken = ConfigurationToken;
        }
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOSDsResponse", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    internal class GetOSDsResponse1 {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("OSDs")]
        public Gardalor.ClientServer.Onvif.ServiceReferences.Schema.OSDConfiguration[] OSDs;
        
        public GetOSDsResponse1() {
        }
        
        public GetOSDsResponse1(Gardalor.ClientServer.Onvif.ServiceReferences.Schema.OSDConfiguration[] OSDs) {
            this.OSDs = OSDs;
        }
    }
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetMasks", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    internal class GetMasksRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        public string Token;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=1)]
        public string ConfigurationToken;
        
        public GetMasksRequest() {
        }
        
        public GetMasksRequest(string Token, string ConfigurationToken) {
            this.Token = Token;
            this.ConfigurationToken = ConfigurationToken;
        }
    }
}
