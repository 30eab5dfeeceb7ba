using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using SyteLin.BeltaNo.DAL.Entities.Entity.StorageState;

[DataContract(Name = "LCustomizableDayInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.StorageState")]
[DebuggerStepThrough]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
public class CustomizableDayInfo : IExtensibleDataObject
{
	private ExtensionDataObject extensionData;
	private DateTime date;
	private CustomizableDayType type;
	private Guid id;
	private string name;
	private DateTime? validUntil;

	public ExtensionDataObject ExtensionData
	{
		get { return extensionData; }
		set { extensionData = value; }
	}

	[DataMember]
	public DateTime Date
	{
		get { return date; }
		set { date = value; }
	}

	[DataMember]
	public CustomizableDayType Type
	{
		get { return type; }
		set { type = value; }
	}

	[DataMember]
	public Guid Id
	{
		get { return id; }
		set { id = value; }
	}

	[DataMember]
	public string Name
	{
		get { return name; }
		set { name = value; }
	}

	[DataMember]
	public DateTime? ValidUntil
	{
		get { return validUntil; }
		set { validUntil = value; }
	}
}
