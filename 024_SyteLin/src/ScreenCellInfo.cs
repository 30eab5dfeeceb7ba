using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout;

[KnownType(typeof(ScreenCellTreeInfo))]
[DebuggerStepThrough]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[DataContract(Name = "ScreenCellInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout")]
public class ScreenCellInfo : ScreenCellSaveData
{
	private ScreenCellContentType contentType;
	private Guid id;

	[DataMember]
	public ScreenCellContentType ContentType
	{
		get { return contentType; }
		set { contentType = value; }
	}

	[DataMember]
	public Guid Id
	{
		get { return id; }
		set { id = value; }
	}
}
