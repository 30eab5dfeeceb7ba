namespace CalraTec {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEventsByDeviceTypes", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEventsByDeviceTypesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public long fromMessageId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public System.DateTime fromDateTime;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public System.DateTime toDateTime;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=3)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities" +
            ".Entity.Log", IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public LogMsgType[] msgTypes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=4)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities" +
            ".Entity.Log", IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public LogMsgSubType[] msgSubTypes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=5)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public string[] deviceTypes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=6)]
        [System.Xml.Serialization.XmlArrayItemAttribute("guid", Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public string[] subjectIDs;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=7)]
        public LogSubjectType subjectType;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=8)]
        public int pageNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=9)]
        public int pageSize;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=10)]
        public LogMessageSortedColumn sortedColumn;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=11)]
        public SortOrder sortOrder;
        
        public GetEventsByDeviceTypesRequest() {
        }
        
        public GetEventsByDeviceTypesRequest(long fromMessageId, System.DateTime fromDateTime, System.DateTime toDateTime, LogMsgType[] msgTypes, LogMsgSubType[] msgSubTypes, string[] deviceTypes, string[] subjectIDs, LogSubjectType subjectType, int pageNumber, int pageSize, LogMessageSortedColumn sortedColumn, SortOrder sortOrder) {
            this.fromMessageId = fromMessageId;
            this.fromDateTime = fromDateTime;
            this.toDateTime = toDateTime;
            this.msgTypes = msgTypes;
            this.msgSubTypes = msgSubTypes;
            this.deviceTypes = deviceTypes;
            this.subjectIDs = subjectIDs;
            this.subjectType = subjectType;
            this.pageNumber = pageNumber;
            this.pageSize = pageSize;
            this.sortedColumn = sortedColumn;
            this.sortOrder = sortOrder;
        }
    }
}
