using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[GeneratedCode ("System.Runtime.Serialization", "4.0.0.0")]
[DebuggerStepThrough]
[DataContract (Name = "AcsKeyInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.AcsKeys")]
public class AcsKeyInfo : AcsKeySaveData
{
	[DataMember]
	public Guid? KeyId { get; set; }
	
	[DataMember]
	public DateTime BeginDate { get; set; }
	
	[DataMember]
	public Int32 Level { get; set; }
}
