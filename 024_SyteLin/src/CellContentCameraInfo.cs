using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[DebuggerStepThrough]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[DataContract(Name = "CellContentCameraInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.Camera")]
public class CellContentCameraInfo : CellContentCameraSaveData
{
	private string title;
	private Guid driverId;

	[DataMember]
	public string Title
	{
		get { return title; }
		set { title = value; }
	}

	[DataMember]
	public Guid DriverId
	{
		get { return driverId; }
		set { driverId = value; }
	}
}
