using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout;

[KnownType(typeof(ScreenCellInfo))]
[KnownType(typeof(ScreenCellTreeInfo))]
[DataContract(Name = "ScreenCellSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout")]
[DebuggerStepThrough]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
public class ScreenCellSaveData : IExtensibleDataObject
{
	private ExtensionDataObject extensionData;
	private string name;
	private ScreenScaleMode scaleMode;
	private bool isVisible;
	private int x;
	private int y;

	public ExtensionDataObject ExtensionData
	{
		get { return extensionData; }
		set { extensionData = value; }
	}

	[DataMember]
	public string Name
	{
		get { return name; }
		set { name = value; }
	}

	[DataMember]
	public ScreenScaleMode ScaleMode
	{
		get { return scaleMode; }
		set { scaleMode = value; }
	}

	[DataMember]
	public bool IsVisible
	{
		get { return isVisible; }
		set { isVisible = value; }
	}

	[DataMember]
	public int X
	{
		get { return x; }
		set { x = value; }
	}

	[DataMember]
	public int Y
	{
		get { return y; }
		set { y = value; }
	}
}
