using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using SyteLin.BeltaNo.DAL.Entities.Driver;

[DataContract(Name = "CellContentFotoIdentificationInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification")]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[DebuggerStepThrough]
public class CellContentFotoIdentificationInfo : CellContentFotoIdentificationSaveData
{
	private string caption;
	private AcsAccessPointType? accessPointType;
	private Guid driverId;
	private int? priority;

	[DataMember]
	public string Caption
	{
		get { return caption; }
		set { caption = value; }
	}

	[DataMember]
	public AcsAccessPointType? AccessPointType
	{
		get { return accessPointType; }
		set { accessPointType = value; }
	}

	[DataMember]
	public Guid DriverId
	{
		get { return driverId; }
		set { driverId = value; }
	}

	[DataMember]
	public int? Priority
	{
		get { return priority; }
		set { priority = value; }
	}
}
