using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

/// <summary>
/// Дополнительное значение типа строка
/// </summary>
[DebuggerStepThrough]
[GeneratedCode ("System.Runtime.Serialization", "4.0.0.0")]
[DataContract (Name = "OwnerStringValue", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields")]
public class OwnerStringValue : OwnerValueBase
{
	/// <summary>
	/// Значение поля
	/// </summary>
	[DataMember]
	public String Value { get; set; }
}
