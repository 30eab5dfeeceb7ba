using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[DataContract(Name = "MELREMEX_IIDK_SlimInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX")]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[DebuggerStepThrough]
public class MelremexIidkSlimInfo : ControllerEndpointInfo
{
	private Guid id;
	private SlaveInfo[] devices;

	[DataMember]
	public Guid Id
	{
		get { return id; }
		set { id = value; }
	}

	[DataMember]
	public SlaveInfo[] Devices
	{
		get { return devices; }
		set { devices = value; }
	}
}
