using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[KnownType (typeof(AccessLevelSaveData))]
[DebuggerStepThrough]
[GeneratedCode ("System.Runtime.Serialization", "4.0.0.0")]
[KnownType (typeof(AcsAccessLevelSlimInfo))]
[DataContract (Name = "AcsAccessLevelSlimBase", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels")]
[KnownType (typeof(AcsAccessLevelSimpleInfo))]
public class AcsAccessLevelSlimBase : IExtensibleDataObject
{
    public ExtensionDataObject ExtensionData { get; set; }

    [DataMember]
    public String Name { get; set; }
}
