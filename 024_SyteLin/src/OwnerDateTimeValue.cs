using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

/// <summary>
/// Дополнительное значение типа дата и время
/// </summary>
[DebuggerStepThrough]
[GeneratedCode ("System.Runtime.Serialization", "4.0.0.0")]
[DataContract (Name = "OwnerDateTimeValue", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields")]
public class OwnerDateTimeValue : OwnerValueBase
{
	/// <summary>
	/// Значение поля
	/// </summary>
	[DataMember]
	public Nullable<DateTime> Value { get; set; }
}
