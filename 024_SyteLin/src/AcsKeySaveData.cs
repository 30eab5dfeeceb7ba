using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[GeneratedCode ("System.Runtime.Serialization", "4.0.0.0")]
[DebuggerStepThrough]
[KnownType (typeof (AcsKeyInfo))]
[DataContract (Name = "AcsKeySaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.AcsKeys")]
public class AcsKeySaveData : IExtensibleDataObject
{
	public ExtensionDataObject ExtensionData { get; set; }
	
	[DataMember]
	public String Description { get; set; }
	
	[DataMember]
	public Nullable<DateTime> ExpiryDate { get; set; }
	
	[DataMember]
	public Int64 KeyCount { get; set; }
	
	[DataMember]
	public Nullable<DateTime> LastUsed { get; set; }
}
