using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[DebuggerStepThrough]
[GeneratedCode ("System.Runtime.Serialization", "4.0.0.0")]
[DataContract (Name = "AcsAccessLevelSlimInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels")]
public class AcsAccessLevelSlimInfo : AccessLevelSaveData
{
    [DataMember]
    public DateTime? ExpiryDate { get; set; }

    [DataMember]
    public Guid Id { get; set; }

    [DataMember]
    public Boolean IsActive { get; set; }
}
