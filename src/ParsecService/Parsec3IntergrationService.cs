namespace ParsecService {
    using System;
    using System.ServiceModel;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class UnblockPersonResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="UnblockPersonResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.UnblockPersonResponseBody Body;
        
        public UnblockPersonResponse() {
        }
        
        public UnblockPersonResponse(ParsecService.UnblockPersonResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://parsec.ru/Parsec3IntergationService")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class UnblockPersonResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult UnblockPersonResult;
        
        public UnblockPersonResponseBody() {
        }
        
        public UnblockPersonResponseBody(ParsecService.BaseResult UnblockPersonResult) {
            this.UnblockPersonResult = UnblockPersonResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class CheckRoleRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CheckRole", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CheckRoleRequestBody Body;
        
        public CheckRoleRequest() {
        }
        
        public CheckRoleRequest(ParsecService.CheckRoleRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://parsec.ru/Parsec3IntergationService")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class CheckRoleRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid sessionID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string roleName;
        
        public CheckRoleRequestBody() {
        }
        
        public CheckRoleRequestBody(System.Guid sessionID, string roleName) {
            this.sessionID = sessionID;
            this.roleName = roleName;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class CheckRoleResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CheckRoleResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CheckRoleResponseBody Body;
        
        public CheckRoleResponse() {
        }
        
        public CheckRoleResponse(ParsecService.CheckRoleResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://parsec.ru/Parsec3IntergationService")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class GetPersonScheduleFixesRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid sessionID;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public System.Guid personID;
        
        public GetPersonScheduleFixesRequestBody() {
        }
        
        public GetPersonScheduleFixesRequestBody(System.Guid sessionID, System.Guid personID) {
            this.sessionID = sessionID;
            this.personID = personID;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://parsec.ru/Parsec3IntergationService")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class AddPersonScheduleFixRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid sessionID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public ParsecService.PersonScheduleFix fix;
        
        public AddPersonScheduleFixRequestBody() {
        }
        
        public AddPersonScheduleFixRequestBody(System.Guid sessionID, ParsecService.PersonScheduleFix fix) {
            this.sessionID = sessionID;
            this.fix = fix;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class AddPersonScheduleFixResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="AddPersonScheduleFixResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.AddPersonScheduleFixResponseBody Body;
        
        public AddPersonScheduleFixResponse() {
        }
        
        public AddPersonScheduleFixResponse(ParsecService.AddPersonScheduleFixResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://parsec.ru/Parsec3IntergationService")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class AddPersonScheduleFixResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ParsecService.GuidResult AddPersonScheduleFixResult;
        
        public AddPersonScheduleFixResponseBody() {
        }
        
        public AddPersonScheduleFixResponseBody(ParsecService.GuidResult AddPersonScheduleFixResult) {
            this.AddPersonScheduleFixResult = AddPersonScheduleFixResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://parsec.ru/Parsec3IntergationService")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class SavePersonScheduleFixRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid sessionID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public ParsecService.PersonScheduleFix fix;
        
        public SavePersonScheduleFixRequestBody() {
        }
        
        public SavePersonScheduleFixRequestBody(System.Guid sessionID, ParsecService.PersonScheduleFix fix) {
            this.sessionID = sessionID;
            this.fix = fix;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SavePersonScheduleFixResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SavePersonScheduleFixResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SavePersonScheduleFixResponseBody Body;
        
        public SavePersonScheduleFixResponse() {
        }
        
        public SavePersonScheduleFixResponse(ParsecService.SavePersonScheduleFixResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://parsec.ru/Parsec3IntergationService")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class DeletePersonScheduleFixRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid sessionID;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public System.Guid personID;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public System.Guid fixID;
        
        public DeletePersonScheduleFixRequestBody() {
        }
        
        public DeletePersonScheduleFixRequestBody(System.Guid sessionID, System.Guid personID, System.Guid fixID) {
            this.sessionID = sessionID;
            this.personID = personID;
            this.fixID = fixID;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SendHardwareCommandRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendHardwareCommand", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SendHardwareCommandRequestBody Body;
        
        public SendHardwareCommandRequest() {
        }
        
        public SendHardwareCommandRequest(ParsecService.SendHardwareCommandRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://parsec.ru/Parsec3IntergationService")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class SendHardwareCommandRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid sessionID;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public System.Guid territoryID;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int command;
        
        public SendHardwareCommandRequestBody() {
        }
        
        public SendHardwareCommandRequestBody(System.Guid sessionID, System.Guid territoryID, int command) {
            this.sessionID = sessionID;
            this.territoryID = territoryID;
            this.command = command;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SendHardwareCommandResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendHardwareCommandResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SendHardwareCommandResponseBody Body;
        
        public SendHardwareCommandResponse() {
        }
        
        public SendHardwareCommandResponse(ParsecService.SendHardwareCommandResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://parsec.ru/Parsec3IntergationService")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class SendHardwareCommandResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult SendHardwareCommandResult;
        
        public SendHardwareCommandResponseBody() {
        }
        
        public SendHardwareCommandResponseBody(ParsecService.BaseResult SendHardwareCommandResult) {
            this.SendHardwareCommandResult = SendHardwareCommandResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetHardwareStateRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetHardwareState", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetHardwareStateRequestBody Body;
        
        public GetHardwareStateRequest() {
        }
        
        public GetHardwareStateRequest(ParsecService.GetHardwareStateRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://parsec.ru/Parsec3IntergationService")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class GetHardwareStateRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid sessionID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public ParsecService.ArrayOfGuid territoryIDs;
        
        public GetHardwareStateRequestBody() {
        }

        public GetHardwareStateRequestBody(System.Guid sessionID, ParsecService.ArrayOfGuid territoryIDs) {
            this.sessionID = sessionID;
            this.territoryIDs = territoryIDs;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetHardwareEventsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetHardwareEvents", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetHardwareEventsRequestBody Body;
        
        public GetHardwareEventsRequest() {
        }
        
        public GetHardwareEventsRequest(ParsecService.GetHardwareEventsRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://parsec.ru/Parsec3IntergationService")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class GetHardwareEventsRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid sessionID;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int fromIndex;
        
        public GetHardwareEventsRequestBody() {
        }
        
        public GetHardwareEventsRequestBody(System.Guid sessionID, int fromIndex) {
            this.sessionID = sessionID;
            this.fromIndex = fromIndex;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetHardwareEventsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetHardwareEventsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetHardwareEventsResponseBody Body;
        
        public GetHardwareEventsResponse() {
        }
        
        public GetHardwareEventsResponse(ParsecService.GetHardwareEventsResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://parsec.ru/Parsec3IntergationService")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class GetHardwareEventsResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ParsecService.ArrayOfString GetHardwareEventsResult;
        
        public GetHardwareEventsResponseBody() {
        }
        
        public GetHardwareEventsResponseBody(ParsecService.ArrayOfString GetHardwareEventsResult) {
            this.GetHardwareEventsResult = GetHardwareEventsResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetHardwareEventsResolvedRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetHardwareEventsResolved", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetHardwareEventsResolvedRequestBody Body;
        
        public GetHardwareEventsResolvedRequest() {
        }
        
        public GetHardwareEventsResolvedRequest(ParsecService.GetHardwareEventsResolvedRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://parsec.ru/Parsec3IntergationService")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class GetHardwareEventsResolvedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid sessionID;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int fromIndex;
        
        public GetHardwareEventsResolvedRequestBody() {
        }
        
        public GetHardwareEventsResolvedRequestBody(System.Guid sessionID, int fromIndex) {
            this.sessionID = sessionID;
            this.fromIndex = fromIndex;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetHardwareEventsResolvedResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetHardwareEventsResolvedResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetHardwareEventsResolvedResponseBody Body;
        
        public GetHardwareEventsResolvedResponse() {
        }
        
        public GetHardwareEventsResolvedResponse(ParsecService.GetHardwareEventsResolvedResponseBody Body) {
            this.Body = Body;
        }
    }
}
