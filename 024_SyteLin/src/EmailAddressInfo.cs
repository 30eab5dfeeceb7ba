using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

[DataContract(Name = "EmailAddressInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation")]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[DebuggerStepThrough]
public class EmailAddressInfo: EmailAddressSaveData
{
	private Guid idField;

	[DataMember]
	public Guid Id
	{
		get
		{
			return this.idField;
		}
		set
		{
			this.idField = value;
		}
	}
}
