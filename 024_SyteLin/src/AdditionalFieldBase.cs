using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields;

[KnownType (typeof (DateTimeAdditionalField))]
[KnownType (typeof (StringAdditionalField))]
[KnownType (typeof (DoubleAdditionalField))]
[KnownType (typeof (IntegerAdditionalField))]
[DebuggerStepThrough]
[GeneratedCode ("System.Runtime.Serialization", "4.0.0.0")]
[DataContract (Name = "AdditionalFieldBase", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields")]
public class AdditionalFieldBase : IExtensibleDataObject
{
	public ExtensionDataObject ExtensionData { get; set; }
	
	[DataMember]
	public FieldType Type { get; set; }
	
	[DataMember]
	public Guid Id { get; set; }
	
	[DataMember]
	public Boolean IsEnabled { get; set; }
	
	[DataMember]
	public String Name { get; set; }
	
	[DataMember]
	public Int32 OrderNumber { get; set; }
	
	[DataMember]
	public OwnerFieldType OwnerType { get; set; }
}
