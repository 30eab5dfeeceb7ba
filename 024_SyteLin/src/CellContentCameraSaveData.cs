using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[KnownType(typeof(CellContentCameraInfo))]
[DebuggerStepThrough]
[DataContract(Name = "CellContentCameraSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.Camera")]
public class CellContentCameraSaveData : IExtensibleDataObject
{
	private ExtensionDataObject extensionData;
	private Guid? cameraId;

	public ExtensionDataObject ExtensionData
	{
		get { return extensionData; }
		set { extensionData = value; }
	}

	[DataMember]
	public Guid? CameraId
	{
		get { return cameraId; }
		set { cameraId = value; }
	}
}
