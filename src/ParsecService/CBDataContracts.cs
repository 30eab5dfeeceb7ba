using System.Runtime.Serialization;

namespace ParsecService {
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="WorktimeInterval", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class WorktimeInterval : TimeInterval {
		
		private int TYPEField;
		
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public int TYPE {
			get {
				return this.TYPEField;
			}
			set {
				if ((this.TYPEField.Equals(value) != true)) {
					this.TYPEField = value;
					this.RaisePropertyChanged("TYPE");
				}
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="ScheduleFix", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class ScheduleFix : ScheduleDay {
		
		private int ACTIONField;
		
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public int ACTION {
			get {
				return this.ACTIONField;
			}
			set {
				if ((this.ACTIONField.Equals(value) != true)) {
					this.ACTIONField = value;
					this.RaisePropertyChanged("ACTION");
				}
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="Schedule", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(AccessSchedule))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(WorktimeSchedule))]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class Schedule : BaseObject {
		
		private System.Guid IDField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string NAMEField;
		
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public System.Guid ID {
			get {
				return this.IDField;
			}
			set {
				if ((this.IDField.Equals(value) != true)) {
					this.IDField = value;
					this.RaisePropertyChanged("ID");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public string NAME {
			get {
				return this.NAMEField;
			}
			set {
				if ((object.ReferenceEquals(this.NAMEField, value) != true)) {
					this.NAMEField = value;
					this.RaisePropertyChanged("NAME");
				}
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="AccessSchedule", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(WorktimeSchedule))]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class AccessSchedule : Schedule {
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string DESCField;
		
		private bool IS_WEEKField;
		
		private int HOLIDAYS_ACTIONField;
		
		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public string DESC {
			get {
				return this.DESCField;
			}
			set {
				if ((object.ReferenceEquals(this.DESCField, value) != true)) {
					this.DESCField = value;
					this.RaisePropertyChanged("DESC");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public bool IS_WEEK {
			get {
				return this.IS_WEEKField;
			}
			set {
				if ((this.IS_WEEKField.Equals(value) != true)) {
					this.IS_WEEKField = value;
					this.RaisePropertyChanged("IS_WEEK");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=2, IsRequired=true)]
		public int HOLIDAYS_ACTION {
			get {
				return this.HOLIDAYS_ACTIONField;
			}
			set {
				if ((this.HOLIDAYS_ACTIONField.Equals(value) != true)) {
					this.HOLIDAYS_ACTIONField = value;
					this.RaisePropertyChanged("HOLIDAYS_ACTION");
				}
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="WorktimeSchedule", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class WorktimeSchedule : AccessSchedule {
		
		private int HOURS_PER_WEEKField;
		
		private int HOURS_PER_DAYField;
		
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public int HOURS_PER_WEEK {
			get {
				return this.HOURS_PER_WEEKField;
			}
			set {
				if ((this.HOURS_PER_WEEKField.Equals(value) != true)) {
					this.HOURS_PER_WEEKField = value;
					this.RaisePropertyChanged("HOURS_PER_WEEK");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=1, IsRequired=true)]
		public int HOURS_PER_DAY {
			get {
				return this.HOURS_PER_DAYField;
			}
			set {
				if ((this.HOURS_PER_DAYField.Equals(value) != true)) {
					this.HOURS_PER_DAYField = value;
					this.RaisePropertyChanged("HOURS_PER_DAY");
				}
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="BaseIdentifier", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Identifier))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(StockIdentifier))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(IdentifierTemp))]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class BaseIdentifier : BaseObject {
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string CODEField;
		
		private System.Guid PERSON_IDField;
		
		private bool IS_PRIMARYField;
		
		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public string CODE {
			get {
				return this.CODEField;
			}
			set {
				if ((object.ReferenceEquals(this.CODEField, value) != true)) {
					this.CODEField = value;
					this.RaisePropertyChanged("CODE");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public System.Guid PERSON_ID {
			get {
				return this.PERSON_IDField;
			}
			set {
				if ((this.PERSON_IDField.Equals(value) != true)) {
					this.PERSON_IDField = value;
					this.RaisePropertyChanged("PERSON_ID");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=2, IsRequired=true)]
		public bool IS_PRIMARY {
			get {
				return this.IS_PRIMARYField;
			}
			set {
				if ((this.IS_PRIMARYField.Equals(value) != true)) {
					this.IS_PRIMARYField = value;
					this.RaisePropertyChanged("IS_PRIMARY");
				}
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="Identifier", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(StockIdentifier))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(IdentifierTemp))]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class Identifier : BaseIdentifier {
		
		private System.Guid ACCGROUP_IDField;
		
		private long PRIVILEGE_MASKField;
		
		private int IDENTIFTYPEField;
		
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public System.Guid ACCGROUP_ID {
			get {
				return this.ACCGROUP_IDField;
			}
			set {
				if ((this.ACCGROUP_IDField.Equals(value) != true)) {
					this.ACCGROUP_IDField = value;
					this.RaisePropertyChanged("ACCGROUP_ID");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public long PRIVILEGE_MASK {
			get {
				return this.PRIVILEGE_MASKField;
			}
			set {
				if ((this.PRIVILEGE_MASKField.Equals(value) != true)) {
					this.PRIVILEGE_MASKField = value;
					this.RaisePropertyChanged("PRIVILEGE_MASK");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=2, IsRequired=true)]
		public int IDENTIFTYPE {
			get {
				return this.IDENTIFTYPEField;
			}
			set {
				if ((this.IDENTIFTYPEField.Equals(value) != true)) {
					this.IDENTIFTYPEField = value;
					this.RaisePropertyChanged("IDENTIFTYPE");
				}
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="IdentifierTemp", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(StockIdentifier))]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class IdentifierTemp : Identifier {
		
		private System.DateTime VALID_FROMField;
		
		private System.DateTime VALID_TOField;
		
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public System.DateTime VALID_FROM {
			get {
				return this.VALID_FROMField;
			}
			set {
				if ((this.VALID_FROMField.Equals(value) != true)) {
					this.VALID_FROMField = value;
					this.RaisePropertyChanged("VALID_FROM");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public System.DateTime VALID_TO {
			get {
				return this.VALID_TOField;
			}
			set {
				if ((this.VALID_TOField.Equals(value) != true)) {
					this.VALID_TOField = value;
					this.RaisePropertyChanged("VALID_TO");
				}
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="StockIdentifier", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class StockIdentifier : IdentifierTemp {
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="BasePerson", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Person))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(PersonWithPhoto))]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class BasePerson : BaseObject {
		
		private System.Guid IDField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string FIRST_NAMEField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string LAST_NAMEField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string MIDDLE_NAMEField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string TAB_NUMField;
		
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public System.Guid ID {
			get {
				return this.IDField;
			}
			set {
				if ((this.IDField.Equals(value) != true)) {
					this.IDField = value;
					this.RaisePropertyChanged("ID");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=1, EmitDefaultValue=false)]
		public string FIRST_NAME {
			get {
				return this.FIRST_NAMEField;
			}
			set {
				if ((object.ReferenceEquals(this.FIRST_NAMEField, value) != true)) {
					this.FIRST_NAMEField = value;
					this.RaisePropertyChanged("FIRST_NAME");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=2, EmitDefaultValue=false)]
		public string LAST_NAME {
			get {
				return this.LAST_NAMEField;
			}
			set {
				if ((object.ReferenceEquals(this.LAST_NAMEField, value) != true)) {
					this.LAST_NAMEField = value;
					this.RaisePropertyChanged("LAST_NAME");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=3, EmitDefaultValue=false)]
		public string MIDDLE_NAME {
			get {
				return this.MIDDLE_NAMEField;
			}
			set {
				if ((object.ReferenceEquals(this.MIDDLE_NAMEField, value) != true)) {
					this.MIDDLE_NAMEField = value;
					this.RaisePropertyChanged("MIDDLE_NAME");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=4, EmitDefaultValue=false)]
		public string TAB_NUM {
			get {
				return this.TAB_NUMField;
			}
			set {
				if ((object.ReferenceEquals(this.TAB_NUMField, value) != true)) {
					this.TAB_NUMField = value;
					this.RaisePropertyChanged("TAB_NUM");
				}
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="Person", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(PersonWithPhoto))]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class Person : BasePerson {
		
		private System.Guid ORG_IDField;
		
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public System.Guid ORG_ID {
			get {
				return this.ORG_IDField;
			}
			set {
				if ((this.ORG_IDField.Equals(value) != true)) {
					this.ORG_IDField = value;
					this.RaisePropertyChanged("ORG_ID");
				}
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="PersonWithPhoto", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class PersonWithPhoto : Person {
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private byte[] PHOTOField;
		
		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public byte[] PHOTO {
			get {
				return this.PHOTOField;
			}
			set {
				if ((object.ReferenceEquals(this.PHOTOField, value) != true)) {
					this.PHOTOField = value;
					this.RaisePropertyChanged("PHOTO");
				}
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="ExtraFieldValue", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(EventsHistoryResult))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(EventsHistory))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(BaseTerritory[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Territory))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(BaseTerritory))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TerritoryWithComponent))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Territory[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Identifier))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(BaseIdentifier))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(StockIdentifier))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(IdentifierTemp))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(AccessSchedule))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Schedule))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Event))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(WorktimeSchedule))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Identifier[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(PersonWithPhoto))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(ScheduleFix))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(GuidResult))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Person))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(BasePerson))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(OrgUnit[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(BaseObject[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Event[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Domain[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(SubAccessGroup))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(EventHistoryQueryParams))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Domain))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(AccessGroup))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Holiday))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(SubAccessGroup[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(AccessGroup[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(PersonScheduleFix))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(PersonScheduleFix[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(HardwareState))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(HardwareState[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(ArrayOfAnyType))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(ArrayOfUnsignedInt))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(EventObject))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(EventObject[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(ObjectResult))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(XmlTypeCode))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(StringResult))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(ArrayOfBase64Binary))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(ArrayOfString))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(ArrayOfGuid))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(PersonExtraFieldTemplate))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(PersonExtraFieldTemplate[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(ScheduleFix[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(ScheduleDay[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Holiday[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(ArrayOfDateTime))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(VisitorRequest))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(ExtraFieldValue[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Person[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(VisitorRequest[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(SessionResult))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(BaseResult))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Schedule[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(Session))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TimeInterval[]))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(TimeInterval))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(WorktimeInterval))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(ScheduleDay))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(OrgUnit))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(BaseOrgUnit))]
	[System.Runtime.Serialization.KnownTypeAttribute(typeof(BaseObject))]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class ExtraFieldValue : BaseObject {
		
		private System.Guid TEMPLATE_IDField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private object VALUEField;
		
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public System.Guid TEMPLATE_ID {
			get {
				return this.TEMPLATE_IDField;
			}
			set {
				if ((this.TEMPLATE_IDField.Equals(value) != true)) {
					this.TEMPLATE_IDField = value;
					this.RaisePropertyChanged("TEMPLATE_ID");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public object VALUE {
			get {
				return this.VALUEField;
			}
			set {
				if ((object.ReferenceEquals(this.VALUEField, value) != true)) {
					this.VALUEField = value;
					this.RaisePropertyChanged("VALUE");
				}
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="Holiday", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class Holiday : BaseObject {
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string NAMEField;
		
		private byte MONTHField;
		
		private byte DAYField;
		
		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public string NAME {
			get {
				return this.NAMEField;
			}
			set {
				if ((object.ReferenceEquals(this.NAMEField, value) != true)) {
					this.NAMEField = value;
					this.RaisePropertyChanged("NAME");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=1, IsRequired=true)]
		public byte MONTH {
			get {
				return this.MONTHField;
			}
			set {
				if ((this.MONTHField.Equals(value) != true)) {
					this.MONTHField = value;
					this.RaisePropertyChanged("MONTH");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=2, IsRequired=true)]
		public byte DAY {
			get {
				return this.DAYField;
			}
			set {
				if ((this.DAYField.Equals(value) != true)) {
					this.DAYField = value;
					this.RaisePropertyChanged("DAY");
				}
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="SubAccessGroup", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class SubAccessGroup : BaseObject {
		
		private System.Guid SubGroupIDField;
		
		private System.Guid ScheduleIDField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private ArrayOfGuid TerritoriesField;
		
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public System.Guid SubGroupID {
			get {
				return this.SubGroupIDField;
			}
			set {
				if ((this.SubGroupIDField.Equals(value) != true)) {
					this.SubGroupIDField = value;
					this.RaisePropertyChanged("SubGroupID");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=1, IsRequired=true)]
		public System.Guid ScheduleID {
			get {
				return this.ScheduleIDField;
			}
			set {
				if ((this.ScheduleIDField.Equals(value) != true)) {
					this.ScheduleIDField = value;
					this.RaisePropertyChanged("ScheduleID");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=2, EmitDefaultValue=false)]
		public ArrayOfGuid Territories {
			get {
				return this.TerritoriesField;
			}
			set {
				if ((object.ReferenceEquals(this.TerritoriesField, value) != true)) {
					this.TerritoriesField = value;
					this.RaisePropertyChanged("Territories");
				}
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
	[System.Runtime.Serialization.DataContractAttribute(Name="Domain", Namespace="http://parsec.ru/Parsec3IntergationService")]
	[System.SerializableAttribute()]
	[System.AlarusSerializableAttribute()]
	public class Domain : BaseObject {
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string NAMEField;
		
		[System.Runtime.Serialization.OptionalFieldAttribute()]
		private string DESCRIPTIONField;
		
		private bool VISITOR_CONTROLField;
		
		private bool IS_SYSTEMField;
		
		[System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
		public string NAME {
			get {
				return this.NAMEField;
			}
			set {
				if ((object.ReferenceEquals(this.NAMEField, value) != true)) {
					this.NAMEField = value;
					this.RaisePropertyChanged("NAME");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=1, EmitDefaultValue=false)]
		public string DESCRIPTION {
			get {
				return this.DESCRIPTIONField;
			}
			set {
				if ((object.ReferenceEquals(this.DESCRIPTIONField, value) != true)) {
					this.DESCRIPTIONField = value;
					this.RaisePropertyChanged("DESCRIPTION");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=2, IsRequired=true)]
		public bool VISITOR_CONTROL {
			get {
				return this.VISITOR_CONTROLField;
			}
			set {
				if ((this.VISITOR_CONTROLField.Equals(value) != true)) {
					this.VISITOR_CONTROLField = value;
					this.RaisePropertyChanged("VISITOR_CONTROL");
				}
			}
		}
		
		[System.Runtime.Serialization.DataMemberAttribute(Order=3, IsRequired=true)]
		public bool IS_SYSTEM {
			get {
				return this.IS_SYSTEMField;
			}
			set {
				if ((this.IS_SYSTEMField.Equals(value) != true)) {
					this.IS_SYSTEMField = value;
					this.RaisePropertyChanged("IS_SYSTEM");
				}
			}
		}
	}
}
