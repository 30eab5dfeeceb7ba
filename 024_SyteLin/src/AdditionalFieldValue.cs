using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[DebuggerStepThrough]
[GeneratedCode ("System.Runtime.Serialization", "4.0.0.0")]
[DataContract (Name = "AdditionalFieldValue", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields")]
public class AdditionalFieldValue : IExtensibleDataObject
{
	public ExtensionDataObject ExtensionData { get; set; }
	
	[DataMember]
	public AdditionalFieldBase Field { get; set; }
	
	[DataMember]
	public OwnerValueBase Owner { get; set; }
}
