using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[DebuggerStepThrough]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[DataContract(Name = "ScreenLayoutInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout")]
public class ScreenLayoutInfo : ScreenLayoutSaveData
{
	private Guid id;
	private ScreenCellTreeInfo cellTree;

	[DataMember]
	public Guid Id
	{
		get { return id; }
		set { id = value; }
	}

	[DataMember]
	public ScreenCellTreeInfo CellTree
	{
		get { return cellTree; }
		set { cellTree = value; }
	}
}
