namespace CalraTec
{
	using System.CodeDom.Compiler;
	using System;
	using System.Xml.Serialization;


	[GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
	[SerializableAttribute()]
	[XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.En" +
		"tity.Log")]
	public enum LogMessageSortedColumn : int {
		None = 0,
		
		Id = 1,
		
		DateTime = 2,
		
		LogMessageType = 3,
		
		LogMessageSubType = 4,
		
		Message = 5,
		
		Details = 6,
	}
}
