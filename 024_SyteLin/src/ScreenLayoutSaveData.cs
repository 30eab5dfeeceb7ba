using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout;

[DataContract(Name = "ScreenLayoutSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout")]
[KnownType(typeof(ScreenLayoutInfo))]
[DebuggerStepThrough]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
public class ScreenLayoutSaveData : IExtensibleDataObject
{
	private ExtensionDataObject extensionData;
	private ScreenAspectRatio aspectRatio;
	private string name;
	private ScreenScaleMode scaleMode;
	private bool isLocked;
	private bool isVisible;

	public ExtensionDataObject ExtensionData
	{
		get { return extensionData; }
		set { extensionData = value; }
	}

	[DataMember]
	public ScreenAspectRatio AspectRatio
	{
		get { return aspectRatio; }
		set { aspectRatio = value; }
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
	public bool IsLocked
	{
		get { return isLocked; }
		set { isLocked = value; }
	}

	[DataMember]
	public bool IsVisible
	{
		get { return isVisible; }
		set { isVisible = value; }
	}
}
