using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[GeneratedCode ("System.Runtime.Serialization", "4.0.0.0")]
[DebuggerStepThrough]
[DataContract (Name = "LEmployeePositionsData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS")]
public class EmployeePositionsData : IExtensibleDataObject
{
    public ExtensionDataObject ExtensionData { get; set; }

    [DataMember]
    public Int64 Count { get; set; }

    [DataMember]
    public EmployeePositionInfo[] Positions { get; set; }
}
