using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[DataContract(Name = "ScreenCellTreeInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout")]
[DebuggerStepThrough]
public class ScreenCellTreeInfo : ScreenCellInfo
{
	private ScreenCellTreeInfo[] children;

	[DataMember]
	public ScreenCellTreeInfo[] Children
	{
		get { return children; }
		set { children = value; }
	}
}
