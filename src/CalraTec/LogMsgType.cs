namespace CalraTec {
    using System;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    
    
    [GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.En" +
        "tity.Log")]
    public enum LogMsgType : int {
        Information = 0,
        Warning = 1,
        Error = 2,
        Alarm = 3,
    }
}
