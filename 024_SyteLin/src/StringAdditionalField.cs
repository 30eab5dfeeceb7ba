using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[DebuggerStepThrough]
[GeneratedCode ("System.Runtime.Serialization", "4.0.0.0")]
[DataContract (Name = "StringField", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields")]
public class StringAdditionalField : AdditionalFieldBase
{
	[DataMember]
	public String Value { get; set; }
}
