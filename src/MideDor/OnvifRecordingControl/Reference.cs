namespace MideDor.OnvifRecordingControl {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRecordingsResponse", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class GetRecordingsResponseMessage {
        
        [System.Xml.Serialization.XmlElementAttribute("RecordingItem")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public MideDor.OnvifRecordingControl.GetRecordingsResponseItem[] RecordingItem;
        
        public GetRecordingsResponseMessage() {
        }
        
        public GetRecordingsResponseMessage(MideDor.OnvifRecordingControl.GetRecordingsResponseItem[] recordingItem) {
            this.RecordingItem = recordingItem;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRecordingJobs", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class GetRecordingJobsMessage {
        
        public GetRecordingJobsMessage() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRecordingJobsResponse", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class GetRecordingJobsResponseMessage {
        
        [System.Xml.Serialization.XmlElementAttribute("JobItem")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public MideDor.OnvifRecordingControl.GetRecordingJobsResponseItem[] JobItem;
        
        public GetRecordingJobsResponseMessage() {
        }
        
        public GetRecordingJobsResponseMessage(MideDor.OnvifRecordingControl.GetRecordingJobsResponseItem[] jobItem) {
            this.JobItem = jobItem;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ExportRecordedData", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class ExportRecordedDataMessage {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public System.DateTime StartTime;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=1)]
        public System.DateTime EndTime;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=2)]
        public MideDor.OnvifRecordingControl.SearchScope Scope;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=3)]
        public string Location;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=4)]
        public MideDor.OnvifRecordingControl.StorageReferencePath StorageReference;
        
        public ExportRecordedDataMessage() {
        }
        
        public ExportRecordedDataMessage(System.DateTime startTime, System.DateTime endTime, MideDor.OnvifRecordingControl.SearchScope scope, string location, MideDor.OnvifRecordingControl.StorageReferencePath storageReference) {
            this.StartTime = startTime;
            this.EndTime = endTime;
            this.Scope = scope;
            this.Location = location;
            this.StorageReference = storageReference;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ExportRecordedDataResponse", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class ExportRecordedDataResponseMessage {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public string Token;
        
        [System.Xml.Serialization.XmlElementAttribute("FileNames")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=1)]
        public string[] FileNames;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=2)]
        public System.Xml.XmlElement AnyElement;
        
        public ExportRecordedDataResponseMessage() {
        }
        
        public ExportRecordedDataResponseMessage(string token, string[] fileNames, System.Xml.XmlElement anyElement) {
            this.Token = token;
            this.FileNames = fileNames;
            this.AnyElement = anyElement;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="StopExportRecordedData", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class StopExportRecordedDataMessage {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public string Token;
        
        public StopExportRecordedDataMessage() {
        }
        
        public StopExportRecordedDataMessage(string token) {
            this.Token = token;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="StopExportRecordedDataResponse", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class StopExportRecordedDataResponseMessage {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public float Progress;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=1)]
        public MideDor.OnvifRecordingControl.ArrayOfFileProgress FileProgresses;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public System.Xml.XmlElement AnyElement;
        
        public StopExportRecordedDataResponseMessage() {
        }
        
        public StopExportRecordedDataResponseMessage(float progress, MideDor.OnvifRecordingControl.ArrayOfFileProgress fileProgresses, System.Xml.XmlElement anyElement) {
            this.Progress = progress;
            this.FileProgresses = fileProgresses;
            this.AnyElement = anyElement;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetExportRecordedDataState", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class GetExportRecordedDataStateMessage {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public string Token;
        
        public GetExportRecordedDataStateMessage() {
        }
        
        public GetExportRecordedDataStateMessage(string token) {
            this.Token = token;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetExportRecordedDataStateResponse", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class GetExportRecordedDataStateResponseMessage {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public float Progress;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=1)]
        public MideDor.OnvifRecordingControl.ArrayOfFileProgress FileProgresses;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public System.Xml.XmlElement AnyElement;
        
        public GetExportRecordedDataStateResponseMessage() {
        }
        
        public GetExportRecordedDataStateResponseMessage(float progress, MideDor.OnvifRecordingControl.ArrayOfFileProgress fileProgresses, System.Xml.XmlElement anyElement) {
            this.Progress = progress;
            this.FileProgresses = fileProgresses;
            this.AnyElement = anyElement;
        }
    }
    
    // GetRecordings' request (no body), as the out CameraStreaming/onvif_recording_search_proxy.cs gives it; the
    // recording contract (IRecordingPort.2.cs) names it.
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRecordings", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class GetRecordingsRequest {
    }
}
