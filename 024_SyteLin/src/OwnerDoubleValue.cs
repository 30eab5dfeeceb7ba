using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

/// <summary>
/// Дополнительное значение типа вещественное число
/// </summary>
[DebuggerStepThrough]
[GeneratedCode ("System.Runtime.Serialization", "4.0.0.0")]
[DataContract (Name = "OwnerDoubleValue", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields")]
public class OwnerDoubleValue : OwnerValueBase
{
	/// <summary>
	/// Значение поля
	/// </summary>
	[DataMember]
	public Nullable<Double> Value { get; set; }
}
