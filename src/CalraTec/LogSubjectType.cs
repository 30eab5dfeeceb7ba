namespace CalraTec {
    using System;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    
    
    [GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.En" +
        "tity.Log")]
    public enum LogSubjectType : int {
        None = 0,
        Operator = 1,
        OperatorGroup = 2,
        Employee = 3,
        EmployeeGroup = 4,
    }
}
