using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[DebuggerStepThrough]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[DataContract(Name = "IvideonCameraDriverInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.IvidionCamera")]
public class IvideonCameraDriverInfo : IExtensibleDataObject
{
	private ExtensionDataObject extensionData;
	private Guid cameraId;
	private string name;
	private Guid driverId;
	private string externalId;

	public ExtensionDataObject ExtensionData
	{
		get { return extensionData; }
		set { extensionData = value; }
	}

	[DataMember]
	public Guid CameraId
	{
		get { return cameraId; }
		set { cameraId = value; }
	}

	[DataMember]
	public string Name
	{
		get { return name; }
		set { name = value; }
	}

	[DataMember]
	public Guid DriverId
	{
		get { return driverId; }
		set { driverId = value; }
	}

	[DataMember]
	public string ExternalId
	{
		get { return externalId; }
		set { externalId = value; }
	}
}
