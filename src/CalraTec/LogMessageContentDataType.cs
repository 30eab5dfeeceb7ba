namespace CalraTec {
    using System;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    
    
    [GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.En" +
        "tity.Log")]
    public enum LogMessageContentDataType : int {
        IVideonLocalArchiveRecord = 0,
        IVideonAccountArchiveRecord = 1,
        PanasonicArchveRecord = 2,
        MELREMEXArchiveRecord = 3,
        NUUOArchiveRecord = 4,
        TrassirArchiveRecord = 5,
    }
}
