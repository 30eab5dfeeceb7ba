using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[GeneratedCode ("System.Runtime.Serialization", "4.0.0.0")]
[DebuggerStepThrough]
[DataContract (Name = "LEmployeePositionInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS")]
public class EmployeePositionInfo : IExtensibleDataObject
{
	public ExtensionDataObject ExtensionData { get; set; }
	
	[DataMember]
	public String Position { get; set; }
	
	[DataMember]
	public Guid Id { get; set; }
	
	[DataMember]
	public Boolean IsActive { get; set; }
	
	[DataMember]
	public String Name { get; set; }
}
