using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using System;

[DebuggerStepThrough]
[GeneratedCode ("System.Runtime.Serialization", "4.0.0.0")]
[DataContract (Name = "DateTimeField", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields")]
public class DateTimeAdditionalField : AdditionalFieldBase
{
	[DataMember]
	public Nullable<DateTime> Value { get; set; }
	
	[DataMember]
	public String Format { get; set; }
	
	[DataMember]
	public Nullable<Boolean> IsChecked { get; set; }
}
