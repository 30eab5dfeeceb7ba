using System.ServiceModel;
using System.CodeDom.Compiler;
using System.ComponentModel;

namespace OrionWsdlService
{
    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetRecognitionChannels", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetRecognitionChannelsRequest

    {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public int Offset;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public int Count;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "", Order = 2)]
        public string Token;

        public GetRecognitionChannelsRequest()
        {
        }
        
        public GetRecognitionChannelsRequest(int Offset, int Count, string Token)
        {
            this.Offset = Offset;
            this.Count = Count;
            this.Token = Token;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetRecognitionChannelsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetRecognitionChannelsResponse

    {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TOperationResultRecognitionChannels @return;

        public GetRecognitionChannelsResponse()
        {
        }

        public GetRecognitionChannelsResponse(TOperationResultRecognitionChannels @return)
        {
            this.@return = @return;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetRecognitionChannelsCount", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetRecognitionChannelsCountRequest

    {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public string Token;

        public GetRecognitionChannelsCountRequest()
        {
        }
        
        public GetRecognitionChannelsCountRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetRecognitionChannelsCountResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetRecognitionChannelsCountResponse

    {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TOperationResultInt @return;

        public GetRecognitionChannelsCountResponse()
        {
        }

        public GetRecognitionChannelsCountResponse(TOperationResultInt @return)
        {
            this.@return = @return;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetRecognitionChannelById", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetRecognitionChannelByIdRequest

    {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public int Id;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public string Token;

        public GetRecognitionChannelByIdRequest()
        {
        }
        
        public GetRecognitionChannelByIdRequest(int Id, string Token)
        {
            this.Id = Id;
            this.Token = Token;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetRecognitionChannelByIdResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetRecognitionChannelByIdResponse

    {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TOperationResultRecognitionChannel @return;

        public GetRecognitionChannelByIdResponse()
        {
        }

        public GetRecognitionChannelByIdResponse(TOperationResultRecognitionChannel @return)
        {
            this.@return = @return;
        }
    }
}
