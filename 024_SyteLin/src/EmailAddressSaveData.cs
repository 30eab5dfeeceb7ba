using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

[DataContract(Name = "EmailAddressSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation")]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[DebuggerStepThrough]
[KnownType(typeof(EmailAddressInfo))]
public class EmailAddressSaveData: IExtensibleDataObject
{

	private ExtensionDataObject extensionDataField;

	private string descriptionField;

	private string emailAddressField;

	private int addressTypeField;

	public ExtensionDataObject ExtensionData
	{
		get
		{
			return this.extensionDataField;
		}
		set
		{
			this.extensionDataField = value;
		}
	}

	[DataMember]
	public string Description
	{
		get
		{
			return this.descriptionField;
		}
		set
		{
			this.descriptionField = value;
		}
	}

	[DataMember]
	public string EmailAddress
	{
		get
		{
			return this.emailAddressField;
		}
		set
		{
			this.emailAddressField = value;
		}
	}

	[DataMember]
	public int AddressType
	{
		get
		{
			return this.addressTypeField;
		}
		set
		{
			this.addressTypeField = value;
		}
	}
}
