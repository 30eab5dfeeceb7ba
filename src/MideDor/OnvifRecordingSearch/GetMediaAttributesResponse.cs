namespace MideDor.OnvifRecordingSearch {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetMediaAttributesResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetMediaAttributesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("MediaAttributes")]
        public MediaAttributes[] MediaAttributes;
        
        public GetMediaAttributesResponse() {
        }
        
        public GetMediaAttributesResponse(MediaAttributes[] MediaAttributes) {
            this.MediaAttributes = MediaAttributes;
        }
    }
}
