namespace SyteLin.BeltaNo.DAL.Entities.Entity.Workplace
{
    using System.Runtime.Serialization;
    
    
    [System.Runtime.Serialization.DataContractAttribute(Name="WorkplaceModuleType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.Workplace")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum WorkplaceModuleType
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EquipmentConfigurator = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AcsConfigurator = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        WorkstationConfigurator = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemConfigurator = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Maps = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Reports = 5,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PhotoIdentification = 6,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Statistics = 7,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        VisitorsScoreboard = 8,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Administrator = 9,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Leader = 10,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RemoteTerminal = 12,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Incidents = 13,
    }
}
