namespace SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints {
    using System;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    
    
    [GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.En" +
        "tity.ACS.AccessLevels.AcsAccesPoints")]
    public enum PassageByRuleOfTwoPersonsMode : int {
        Off = 0,
        FirstPerson = 1,
        SecondPerson = 2,
        DoublePass = 3,
    }
}
