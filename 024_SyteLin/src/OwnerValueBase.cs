using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[KnownType (typeof (OwnerIntValue))]
[KnownType (typeof (OwnerStringValue))]
[KnownType (typeof (OwnerDoubleValue))]
[KnownType (typeof (OwnerDateTimeValue))]
[DebuggerStepThrough]
[GeneratedCode ("System.Runtime.Serialization", "4.0.0.0")]
[DataContract (Name = "OwnerValueBase", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields")]
public class OwnerValueBase : IExtensibleDataObject
{
	public ExtensionDataObject ExtensionData { get; set; }
	
	[DataMember]
	public Guid Id { get; set; }
}
