using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[GeneratedCode ("System.Runtime.Serialization", "4.0.0.0")]
[DataContract (Name = "AcsAccessLevelSimpleInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels")]
[DebuggerStepThrough]
public class AcsAccessLevelSimpleInfo : AcsAccessLevelSlimBase
{
	[DataMember]
	public Guid Id { get; set; }
}
