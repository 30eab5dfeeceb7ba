/*
 * Holds the data contract classes that the DataContractSerializer writes to and reads from XML,
 * covering cabinet configuration and status, port and slot records, camera and list records,
 * device records, license entries and reporting settings. Each class stores its values in private
 * backing fields behind public get/set properties, with no logic or validation, so whatever the
 * serializer or a caller assigns is kept as is. Every class implements IExtensibleDataObject, so
 * XML members a class does not declare survive a read and are written back on the next write. Some
 * classes nest others: a cabinet status holds slot records, and a collection result holds device
 * records from the Entity namespace.
 */
namespace SyteLin.BeltaNo.DAL.Entities.Driver.KeyKeeper
{
	/// <summary>
	/// KeyKeeperConfiguration carries settings as plain values. The Name and Namespace in the
	/// DataContract attribute fix the XML element name and namespace, so renaming the class or
	/// moving it to another C# namespace leaves the wire format unchanged. Editing those strings
	/// stops it matching payloads written under the old ones. DebuggerStepThrough makes the
	/// debugger step over these accessors instead of into them.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.Key" +
		"Keeper", Name="KeyKeeperConfiguration")]
	public class KeyKeeperConfiguration : object, global::System.Runtime.Serialization.IExtensibleDataObject
	{
		/// <summary>
		/// The serializer fills this with any incoming elements that match no DataMember here and
		/// emits them again when the object is serialized. Replacing or clearing it drops those
		/// elements from the next write.
		/// </summary>
		private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		/// <summary>
		/// With no explicit Order, DataContractSerializer writes members in alphabetical order,
		/// which is the order these fields are declared in. A new member takes its place by name,
		/// not by where it sits in the file.
		/// </summary>
		private global::System.DateTime CreatedDateTimeField;
		/// <summary>
		/// The XML element name is the property name exactly as spelled, so renaming
		/// MdifiedDateTime changes the contract and existing payloads would no longer fill it.
		/// </summary>
		private global::System.DateTime MdifiedDateTimeField;
		/// <summary>
		/// The three NTP strings are independent members and nothing checks their format. A missing
		/// element leaves null, because DataContractSerializer does not run constructors or field
		/// initializers when it builds the object.
		/// </summary>
		private string NTP1Field;
		private string NTP2Field;
		private string NTP3Field;
		/// <summary>
		/// Because this is an int, an absent element yields 0 rather than null, and nothing here
		/// bounds the value or rejects negatives.
		/// </summary>
		private int RfidKeyLengthField;
		/// <summary>
		/// This is a free string rather than a TimeZoneInfo, so parsing it and deciding whether it
		/// is valid is up to whoever reads it.
		/// </summary>
		private string TimeZoneField;
		public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData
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
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.DateTime CreatedDateTime
		{
			get
			{
				return this.CreatedDateTimeField;
			}
			set
			{
				this.CreatedDateTimeField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.DateTime MdifiedDateTime
		{
			get
			{
				return this.MdifiedDateTimeField;
			}
			set
			{
				this.MdifiedDateTimeField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string NTP1
		{
			get
			{
				return this.NTP1Field;
			}
			set
			{
				this.NTP1Field = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string NTP2
		{
			get
			{
				return this.NTP2Field;
			}
			set
			{
				this.NTP2Field = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string NTP3
		{
			get
			{
				return this.NTP3Field;
			}
			set
			{
				this.NTP3Field = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public int RfidKeyLength
		{
			get
			{
				return this.RfidKeyLengthField;
			}
			set
			{
				this.RfidKeyLengthField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string TimeZone
		{
			get
			{
				return this.TimeZoneField;
			}
			set
			{
				this.TimeZoneField = value;
			}
		}
	}
}
namespace SyteLin.BeltaNo.DAL.Entities.Driver.KeyKeeper
{
	/// <summary>
	/// KeyKeeperCabinet is a flat record with a numeric ID plus separate ExternalID, Name and
	/// Comment strings. Nothing here enforces that any of them is unique or that the two
	/// identifiers agree with each other.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.Key" +
		"Keeper", Name="KeyKeeperCabinet")]
	public class KeyKeeperCabinet : object, global::System.Runtime.Serialization.IExtensibleDataObject
	{
		private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		private string CommentField;
		private string ExternalIDField;
		/// <summary>
		/// An absent ID element leaves 0, which cannot be told apart from a real ID of 0.
		/// </summary>
		private int IDField;
		private string NameField;
		public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData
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
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string Comment
		{
			get
			{
				return this.CommentField;
			}
			set
			{
				this.CommentField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string ExternalID
		{
			get
			{
				return this.ExternalIDField;
			}
			set
			{
				this.ExternalIDField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public int ID
		{
			get
			{
				return this.IDField;
			}
			set
			{
				this.IDField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string Name
		{
			get
			{
				return this.NameField;
			}
			set
			{
				this.NameField = value;
			}
		}
	}
}
namespace SyteLin.BeltaNo.DAL.Entities.Driver.KeyKeeper
{
	/// <summary>
	/// KeyKeeperPort describes one port through numeric Address, DeviceType and ID values, a name
	/// and an optional cabinet reference. It follows the same contract naming and round-trip rules
	/// as the other classes.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.Key" +
		"Keeper", Name="KeyKeeperPort")]
	public class KeyKeeperPort : object, global::System.Runtime.Serialization.IExtensibleDataObject
	{
		private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		private int AddressField;
		/// <summary>
		/// DeviceType is a plain int with no enum constraining it, so any value the sender writes
		/// is accepted unchanged.
		/// </summary>
		private int DeviceTypeField;
		private int IDField;
		/// <summary>
		/// Being nullable, this deserializes to null when the element is absent or marked nil. That
		/// lets a port carry no cabinet id at all, unlike ID and Address, which fall back to 0.
		/// </summary>
		private System.Nullable<int> KeyCabinetIdField;
		private string NameField;
		public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData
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
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public int Address
		{
			get
			{
				return this.AddressField;
			}
			set
			{
				this.AddressField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public int DeviceType
		{
			get
			{
				return this.DeviceTypeField;
			}
			set
			{
				this.DeviceTypeField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public int ID
		{
			get
			{
				return this.IDField;
			}
			set
			{
				this.IDField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public System.Nullable<int> KeyCabinetId
		{
			get
			{
				return this.KeyCabinetIdField;
			}
			set
			{
				this.KeyCabinetIdField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string Name
		{
			get
			{
				return this.NameField;
			}
			set
			{
				this.NameField = value;
			}
		}
	}
}
namespace SyteLin.BeltaNo.DAL.Entities.Driver.KeyKeeper
{
	/// <summary>
	/// CabinetStatus combines two flags, a slot count and an array of SlotInfo records. The members
	/// are filled independently, and no code here keeps them consistent with one another.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.Key" +
		"Keeper", Name="CabinetStatus")]
	public class CabinetStatus : object, global::System.Runtime.Serialization.IExtensibleDataObject
	{
		private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		private bool IsConnectedField;
		private bool IsOpenedField;
		/// <summary>
		/// SlotsCount is not derived from SlotsStatus.Length. For example, a payload with
		/// SlotsCount 12 and ten SlotInfo entries deserializes without complaint.
		/// </summary>
		private int SlotsCountField;
		/// <summary>
		/// The getter returns the stored array itself, so changes to its elements are seen by every
		/// holder of this object. It is null, not empty, when the element is absent.
		/// </summary>
		private SyteLin.BeltaNo.DAL.Entities.Driver.KeyKeeper.SlotInfo[] SlotsStatusField;
		public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData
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
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public bool IsConnected
		{
			get
			{
				return this.IsConnectedField;
			}
			set
			{
				this.IsConnectedField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public bool IsOpened
		{
			get
			{
				return this.IsOpenedField;
			}
			set
			{
				this.IsOpenedField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public int SlotsCount
		{
			get
			{
				return this.SlotsCountField;
			}
			set
			{
				this.SlotsCountField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public SyteLin.BeltaNo.DAL.Entities.Driver.KeyKeeper.SlotInfo[] SlotsStatus
		{
			get
			{
				return this.SlotsStatusField;
			}
			set
			{
				this.SlotsStatusField = value;
			}
		}
	}
}
namespace SyteLin.BeltaNo.DAL.Entities.Driver.KeyKeeper
{
	/// <summary>
	/// SlotInfo describes one slot: its number, the key number and name, and two independent flags.
	/// The members follow the contract's alphabetical order.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.Key" +
		"Keeper", Name="SlotInfo")]
	public class SlotInfo : object, global::System.Runtime.Serialization.IExtensibleDataObject
	{
		private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		/// <summary>
		/// IsKeyUnknown and IsUnknownObject are separate booleans that may both be true or both
		/// false. No rule here ties either of them to KeyName or KeyNumber.
		/// </summary>
		private bool IsKeyUnknownField;
		private bool IsUnknownObjectField;
		private string KeyNameField;
		/// <summary>
		/// KeyNumber is a long here and also in RoomKeyInfo, so a value copied between the two
		/// needs no narrowing.
		/// </summary>
		private long KeyNumberField;
		/// <summary>
		/// Nothing here states whether slot numbering starts at 0 or at 1, and no range is checked
		/// against the cabinet's SlotsCount.
		/// </summary>
		private int SlotNumberField;
		public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData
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
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public bool IsKeyUnknown
		{
			get
			{
				return this.IsKeyUnknownField;
			}
			set
			{
				this.IsKeyUnknownField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public bool IsUnknownObject
		{
			get
			{
				return this.IsUnknownObjectField;
			}
			set
			{
				this.IsUnknownObjectField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string KeyName
		{
			get
			{
				return this.KeyNameField;
			}
			set
			{
				this.KeyNameField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public long KeyNumber
		{
			get
			{
				return this.KeyNumberField;
			}
			set
			{
				this.KeyNumberField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public int SlotNumber
		{
			get
			{
				return this.SlotNumberField;
			}
			set
			{
				this.SlotNumberField = value;
			}
		}
	}
}
namespace SyteLin.BeltaNo.DAL.Entities.Driver.KeyKeeper
{
	/// <summary>
	/// RoomKeyInfo flattens cabinet, controller, key and slot fields into one record. Its cabinet
	/// is identified by the string CabinetID, while KeyKeeperCabinet.ID is an int, so any
	/// conversion between them is left to the code that fills these objects.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.Key" +
		"Keeper", Name="RoomKeyInfo")]
	public class RoomKeyInfo : object, global::System.Runtime.Serialization.IExtensibleDataObject
	{
		private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		private string CabinetIDField;
		private string CabinetNameField;
		/// <summary>
		/// Guid is a struct, so an absent ControllerID element yields Guid.Empty rather than null.
		/// </summary>
		private System.Guid ControllerIDField;
		private string ControllerNameField;
		private long KeyNumberField;
		/// <summary>
		/// Slot is an int with the same missing-element default of 0 as SlotInfo.SlotNumber. A real
		/// slot 0 and an absent one therefore look the same.
		/// </summary>
		private int SlotField;
		public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData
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
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string CabinetID
		{
			get
			{
				return this.CabinetIDField;
			}
			set
			{
				this.CabinetIDField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string CabinetName
		{
			get
			{
				return this.CabinetNameField;
			}
			set
			{
				this.CabinetNameField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public System.Guid ControllerID
		{
			get
			{
				return this.ControllerIDField;
			}
			set
			{
				this.ControllerIDField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string ControllerName
		{
			get
			{
				return this.ControllerNameField;
			}
			set
			{
				this.ControllerNameField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public long KeyNumber
		{
			get
			{
				return this.KeyNumberField;
			}
			set
			{
				this.KeyNumberField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public int Slot
		{
			get
			{
				return this.SlotField;
			}
			set
			{
				this.SlotField = value;
			}
		}
	}
}
namespace SyteLin.BeltaNo.DAL.Entities.Driver.NTechLab
{
	/// <summary>
	/// NTechLabRecognitionServiceResult bundles an array of camera records, an array of list
	/// records and one sync-state member into a single reply object. Each nested type is serialized
	/// under its own contract.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.NTec" +
		"hLab", Name="NTechLabRecognitionServiceResult")]
	public class NTechLabRecognitionServiceResult : object, global::System.Runtime.Serialization.IExtensibleDataObject
	{
		private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		/// <summary>
		/// Both arrays are returned by reference and are null when their elements are missing from
		/// the XML, so callers iterating them need a null check.
		/// </summary>
		private SyteLin.BeltaNo.DAL.Entities.Driver.NTechLab.NTechLabCameraInfo[] CamerasField;
		private SyteLin.BeltaNo.DAL.Entities.Driver.NTechLab.NTechLabDossierListInfo[] DossierListsField;
		/// <summary>
		/// This is a single nested member rather than an array. It is written as a child element
		/// using the member type's own data contract.
		/// </summary>
		private SyteLin.BeltaNo.DAL.Entities.Driver.NTechLab.NTechLabConfigSyncState SyncStateField;
		public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData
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
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public SyteLin.BeltaNo.DAL.Entities.Driver.NTechLab.NTechLabCameraInfo[] Cameras
		{
			get
			{
				return this.CamerasField;
			}
			set
			{
				this.CamerasField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public SyteLin.BeltaNo.DAL.Entities.Driver.NTechLab.NTechLabDossierListInfo[] DossierLists
		{
			get
			{
				return this.DossierListsField;
			}
			set
			{
				this.DossierListsField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public SyteLin.BeltaNo.DAL.Entities.Driver.NTechLab.NTechLabConfigSyncState SyncState
		{
			get
			{
				return this.SyncStateField;
			}
			set
			{
				this.SyncStateField = value;
			}
		}
	}
}
namespace SyteLin.BeltaNo.DAL.Entities.Driver.NTechLab
{
	/// <summary>
	/// NTechLabCameraInfo holds one camera's id, name, URL, comment and two timestamps. Like the
	/// rest of this file, it is a plain value holder.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.NTec" +
		"hLab", Name="NTechLabCameraInfo")]
	public class NTechLabCameraInfo : object, global::System.Runtime.Serialization.IExtensibleDataObject
	{
		private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		private string CommentField;
		/// <summary>
		/// DateTime values keep their Kind through serialization. Both dates become
		/// DateTime.MinValue when absent, and nothing checks that ModificationDate is not earlier
		/// than CreationDate.
		/// </summary>
		private System.DateTime CreationDateField;
		private int IdField;
		private System.DateTime ModificationDateField;
		private string NameField;
		/// <summary>
		/// Url stays a string and is never parsed into a Uri here, so malformed values pass through
		/// unchanged.
		/// </summary>
		private string UrlField;
		public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData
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
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string Comment
		{
			get
			{
				return this.CommentField;
			}
			set
			{
				this.CommentField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public System.DateTime CreationDate
		{
			get
			{
				return this.CreationDateField;
			}
			set
			{
				this.CreationDateField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public int Id
		{
			get
			{
				return this.IdField;
			}
			set
			{
				this.IdField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public System.DateTime ModificationDate
		{
			get
			{
				return this.ModificationDateField;
			}
			set
			{
				this.ModificationDateField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string Name
		{
			get
			{
				return this.NameField;
			}
			set
			{
				this.NameField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string Url
		{
			get
			{
				return this.UrlField;
			}
			set
			{
				this.UrlField = value;
			}
		}
	}
}
namespace SyteLin.BeltaNo.DAL.Entities.Driver.NTechLab
{
	/// <summary>
	/// NTechLabDossierListInfo holds one list's id, name, comment and an Active flag. It shares the
	/// NTechLab contract namespace with the camera and result types.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.NTec" +
		"hLab", Name="NTechLabDossierListInfo")]
	public class NTechLabDossierListInfo : object, global::System.Runtime.Serialization.IExtensibleDataObject
	{
		private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		/// <summary>
		/// A missing Active element deserializes as false, the bool default, and is
		/// indistinguishable from an explicit false.
		/// </summary>
		private bool ActiveField;
		private string CommentField;
		private int IdField;
		private string NameField;
		public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData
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
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public bool Active
		{
			get
			{
				return this.ActiveField;
			}
			set
			{
				this.ActiveField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string Comment
		{
			get
			{
				return this.CommentField;
			}
			set
			{
				this.CommentField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public int Id
		{
			get
			{
				return this.IdField;
			}
			set
			{
				this.IdField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string Name
		{
			get
			{
				return this.NameField;
			}
			set
			{
				this.NameField = value;
			}
		}
	}
}
namespace SyteLin.BeltaNo.DAL.Entities.Driver.Panasonic
{
	/// <summary>
	/// PanasonicCameraCollectionResult wraps a single array of LDriverFullInfo records. The member
	/// element belongs to this class's contract namespace, while the fields inside each
	/// LDriverFullInfo are written in the Entity namespace declared on that type.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.Pana" +
		"sonic", Name="PanasonicCameraCollectionResult")]
	public class PanasonicCameraCollectionResult : object, global::System.Runtime.Serialization.IExtensibleDataObject
	{
		private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		/// <summary>
		/// The array is stored and returned by reference, so a caller that edits an element changes
		/// the record this result holds.
		/// </summary>
		private SyteLin.BeltaNo.DAL.Entities.Entity.LDriverFullInfo[] DriverFullInfoField;
		public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData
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
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public SyteLin.BeltaNo.DAL.Entities.Entity.LDriverFullInfo[] DriverFullInfo
		{
			get
			{
				return this.DriverFullInfoField;
			}
			set
			{
				this.DriverFullInfoField = value;
			}
		}
	}
}
namespace SyteLin.BeltaNo.DAL.Entities.Entity
{
	/// <summary>
	/// License is five strings describing a module, an element and a value. Value is kept as text,
	/// so any typed interpretation happens wherever it is read.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity", Name="License")]
	public class License : object, global::System.Runtime.Serialization.IExtensibleDataObject
	{
		private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		private string ElementIDField;
		private string ElementNameField;
		private string ModuleIDField;
		private string ModuleNameField;
		/// <summary>
		/// An absent Value element leaves null, and a present but empty element gives an empty
		/// string; consumers may need to handle the two cases separately.
		/// </summary>
		private string ValueField;
		public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData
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
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string ElementID
		{
			get
			{
				return this.ElementIDField;
			}
			set
			{
				this.ElementIDField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string ElementName
		{
			get
			{
				return this.ElementNameField;
			}
			set
			{
				this.ElementNameField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string ModuleID
		{
			get
			{
				return this.ModuleIDField;
			}
			set
			{
				this.ModuleIDField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string ModuleName
		{
			get
			{
				return this.ModuleNameField;
			}
			set
			{
				this.ModuleNameField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string Value
		{
			get
			{
				return this.ValueField;
			}
			set
			{
				this.ValueField = value;
			}
		}
	}
}
namespace SyteLin.BeltaNo.DAL.Entities.Entity
{
	/// <summary>
	/// ReportingServicesData groups three strings that are written into the serialized XML as
	/// ordinary elements, alongside any extension data it carried in.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity", Name="ReportingServicesData")]
	public class ReportingServicesData : object, global::System.Runtime.Serialization.IExtensibleDataObject
	{
		private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		private string LoginField;
		private string PasswordField;
		/// <summary>
		/// Url here is also a plain string with no parsing or format check.
		/// </summary>
		private string UrlField;
		public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData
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
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string Login
		{
			get
			{
				return this.LoginField;
			}
			set
			{
				this.LoginField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string Password
		{
			get
			{
				return this.PasswordField;
			}
			set
			{
				this.PasswordField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string Url
		{
			get
			{
				return this.UrlField;
			}
			set
			{
				this.UrlField = value;
			}
		}
	}
}
namespace SyteLin.BeltaNo.DAL.Entities.Entity
{
	/// <summary>
	/// LDriverFullInfo is the most detailed record in this file. It combines identity values,
	/// flags, parent linkage, a state value and two property arrays, and its members are written
	/// alphabetically in the Entity contract namespace.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[global::System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity", Name="LDriverFullInfo")]
	public class LDriverFullInfo : object, global::System.Runtime.Serialization.IExtensibleDataObject
	{
		private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		/// <summary>
		/// DeviceServerId and Id are non-nullable Guids, so they become Guid.Empty when missing,
		/// whereas ParentId can be null.
		/// </summary>
		private System.Guid DeviceServerIdField;
		private string DriverTypeField;
		/// <summary>
		/// A missing FilterTagIds element yields null, which differs from an empty array and should
		/// be checked separately by consumers.
		/// </summary>
		private System.Guid[] FilterTagIdsField;
		private System.Guid IdField;
		private bool IsActiveField;
		/// <summary>
		/// IsUnknownID and IsActive are independent bools defaulting to false, and nothing links
		/// them to the value of Id.
		/// </summary>
		private bool IsUnknownIDField;
		private string NameField;
		/// <summary>
		/// ParentId and ParentPropertyName are separate members, and no code here requires them to
		/// be set together or both left empty.
		/// </summary>
		private System.Nullable<System.Guid> ParentIdField;
		private string ParentPropertyNameField;
		/// <summary>
		/// Properties and States share the element type LResourcePropertyValue but are distinct
		/// arrays. Swapping their contents changes the meaning of the record, not its shape.
		/// </summary>
		private SyteLin.BeltaNo.DAL.Entities.Entity.LResourcePropertyValue[] PropertiesField;
		/// <summary>
		/// State holds a single enum value next to the States array. Enum values are written by
		/// member name, so renaming an enum member changes the XML this class produces.
		/// </summary>
		private SyteLin.BeltaNo.DAL.Entities.Driver.DeviceStateEnum StateField;
		private SyteLin.BeltaNo.DAL.Entities.Entity.LResourcePropertyValue[] StatesField;
		public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData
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
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public System.Guid DeviceServerId
		{
			get
			{
				return this.DeviceServerIdField;
			}
			set
			{
				this.DeviceServerIdField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string DriverType
		{
			get
			{
				return this.DriverTypeField;
			}
			set
			{
				this.DriverTypeField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public System.Guid[] FilterTagIds
		{
			get
			{
				return this.FilterTagIdsField;
			}
			set
			{
				this.FilterTagIdsField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public System.Guid Id
		{
			get
			{
				return this.IdField;
			}
			set
			{
				this.IdField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public bool IsActive
		{
			get
			{
				return this.IsActiveField;
			}
			set
			{
				this.IsActiveField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public bool IsUnknownID
		{
			get
			{
				return this.IsUnknownIDField;
			}
			set
			{
				this.IsUnknownIDField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string Name
		{
			get
			{
				return this.NameField;
			}
			set
			{
				this.NameField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public System.Nullable<System.Guid> ParentId
		{
			get
			{
				return this.ParentIdField;
			}
			set
			{
				this.ParentIdField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public string ParentPropertyName
		{
			get
			{
				return this.ParentPropertyNameField;
			}
			set
			{
				this.ParentPropertyNameField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public SyteLin.BeltaNo.DAL.Entities.Entity.LResourcePropertyValue[] Properties
		{
			get
			{
				return this.PropertiesField;
			}
			set
			{
				this.PropertiesField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public SyteLin.BeltaNo.DAL.Entities.Driver.DeviceStateEnum State
		{
			get
			{
				return this.StateField;
			}
			set
			{
				this.StateField = value;
			}
		}
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public SyteLin.BeltaNo.DAL.Entities.Entity.LResourcePropertyValue[] States
		{
			get
			{
				return this.StatesField;
			}
			set
			{
				this.StatesField = value;
			}
		}
	}
}
