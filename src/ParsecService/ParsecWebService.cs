namespace ParsecService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.AlarusSerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="EventsHistoryResult", Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class EventsHistoryResult : ParsecService.BaseResult {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ParsecService.EventsHistory ValueField;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public ParsecService.EventsHistory Value {
            get {
                return this.ValueField;
            }
            set {
                if ((object.ReferenceEquals(this.ValueField, value) != true)) {
                    this.ValueField = value;
                    this.RaisePropertyChanged("Value");
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.AlarusSerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ObjectResult", Namespace="http://parsec.ru/Parsec3IntergationService")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ExtraFieldValue))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.VisitorRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.StringResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ExtraFieldValue[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.VisitorRequest[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ScheduleFix[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ScheduleDay[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Person[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Schedule[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Event[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ArrayOfGuid))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.EventsHistoryResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.EventsHistory))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ArrayOfString))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.XmlTypeCode))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ArrayOfBase64Binary))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.PersonExtraFieldTemplate[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.PersonExtraFieldTemplate))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ArrayOfAnyType))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.EventObject[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.EventHistoryQueryParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ArrayOfUnsignedInt))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.EventObject))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.HardwareState))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.HardwareState[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.PersonScheduleFix[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.PersonScheduleFix))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Holiday))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.AccessGroup))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ArrayOfDateTime))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Holiday[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.AccessGroup[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Domain[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Domain))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.SubAccessGroup[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.SubAccessGroup))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.BaseTerritory[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.TimeInterval[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.TimeInterval))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.BaseObject))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ScheduleDay))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Schedule))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.AccessSchedule))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.WorktimeInterval))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ScheduleFix))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.BaseOrgUnit))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Session))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.OrgUnit))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.SessionResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.BaseResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Identifier[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.GuidResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.OrgUnit[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.PersonWithPhoto))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.BaseTerritory))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.TerritoryWithComponent))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Territory[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Territory))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.BaseObject[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.BaseIdentifier))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Identifier))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.WorktimeSchedule))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Event))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.BasePerson))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Person))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.IdentifierTemp))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.StockIdentifier))]
    public class ObjectResult : ParsecService.BaseResult {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private object ValueField;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public object Value {
            get {
                return this.ValueField;
            }
            set {
                if ((object.ReferenceEquals(this.ValueField, value) != true)) {
                    this.ValueField = value;
                    this.RaisePropertyChanged("Value");
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.AlarusSerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="StringResult", Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class StringResult : ParsecService.BaseResult {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ValueField;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string Value {
            get {
                return this.ValueField;
            }
            set {
                if ((object.ReferenceEquals(this.ValueField, value) != true)) {
                    this.ValueField = value;
                    this.RaisePropertyChanged("Value");
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.AlarusSerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SessionResult", Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SessionResult : ParsecService.BaseResult {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ParsecService.Session ValueField;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public ParsecService.Session Value {
            get {
                return this.ValueField;
            }
            set {
                if ((object.ReferenceEquals(this.ValueField, value) != true)) {
                    this.ValueField = value;
                    this.RaisePropertyChanged("Value");
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.AlarusSerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Session", Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class Session : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private System.Guid SessionIDField;
        
        private System.Guid RootOrgUnitIDField;
        
        private System.Guid RootTerritoryIDField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid SessionID {
            get {
                return this.SessionIDField;
            }
            set {
                if ((this.SessionIDField.Equals(value) != true)) {
                    this.SessionIDField = value;
                    this.RaisePropertyChanged("SessionID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public System.Guid RootOrgUnitID {
            get {
                return this.RootOrgUnitIDField;
            }
            set {
                if ((this.RootOrgUnitIDField.Equals(value) != true)) {
                    this.RootOrgUnitIDField = value;
                    this.RaisePropertyChanged("RootOrgUnitID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public System.Guid RootTerritoryID {
            get {
                return this.RootTerritoryIDField;
            }
            set {
                if ((this.RootTerritoryIDField.Equals(value) != true)) {
                    this.RootTerritoryIDField = value;
                    this.RaisePropertyChanged("RootTerritoryID");
                }
            }
        }

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.AlarusSerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="EventsHistory", Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class EventsHistory : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ParsecService.Event[] EventsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ParsecService.ArrayOfGuid PersonsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ParsecService.ArrayOfString PersonFullNamesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ParsecService.ArrayOfGuid TerritoriesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ParsecService.ArrayOfString TerritoryNamesField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public ParsecService.Event[] Events {
            get {
                return this.EventsField;
            }
            set {
                if ((object.ReferenceEquals(this.EventsField, value) != true)) {
                    this.EventsField = value;
                    this.RaisePropertyChanged("Events");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public ParsecService.ArrayOfGuid Persons {
            get {
                return this.PersonsField;
            }
            set {
                if ((object.ReferenceEquals(this.PersonsField, value) != true)) {
                    this.PersonsField = value;
                    this.RaisePropertyChanged("Persons");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public ParsecService.ArrayOfString PersonFullNames {
            get {
                return this.PersonFullNamesField;
            }
            set {
                if ((object.ReferenceEquals(this.PersonFullNamesField, value) != true)) {
                    this.PersonFullNamesField = value;
                    this.RaisePropertyChanged("PersonFullNames");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public ParsecService.ArrayOfGuid Territories {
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
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public ParsecService.ArrayOfString TerritoryNames {
            get {
                return this.TerritoryNamesField;
            }
            set {
                if ((object.ReferenceEquals(this.TerritoryNamesField, value) != true)) {
                    this.TerritoryNamesField = value;
                    this.RaisePropertyChanged("TerritoryNames");
                }
            }
        }

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.AlarusSerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Event", Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class Event : ParsecService.BaseObject {
        
        private System.DateTime EventDateField;
        
        private int EventTypeField;
        
        private int EventPersonIndexField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CODEField;
        
        private int EventTerritoryIndexField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.DateTime EventDate {
            get {
                return this.EventDateField;
            }
            set {
                if ((this.EventDateField.Equals(value) != true)) {
                    this.EventDateField = value;
                    this.RaisePropertyChanged("EventDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int EventType {
            get {
                return this.EventTypeField;
            }
            set {
                if ((this.EventTypeField.Equals(value) != true)) {
                    this.EventTypeField = value;
                    this.RaisePropertyChanged("EventType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public int EventPersonIndex {
            get {
                return this.EventPersonIndexField;
            }
            set {
                if ((this.EventPersonIndexField.Equals(value) != true)) {
                    this.EventPersonIndexField = value;
                    this.RaisePropertyChanged("EventPersonIndex");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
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
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=4)]
        public int EventTerritoryIndex {
            get {
                return this.EventTerritoryIndexField;
            }
            set {
                if ((this.EventTerritoryIndexField.Equals(value) != true)) {
                    this.EventTerritoryIndexField = value;
                    this.RaisePropertyChanged("EventTerritoryIndex");
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.AlarusSerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name="ArrayOfGuid", Namespace="http://parsec.ru/Parsec3IntergationService", ItemName="guid")]
    public class ArrayOfGuid : System.Collections.Generic.List<System.Guid> {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.AlarusSerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name="ArrayOfString", Namespace="http://parsec.ru/Parsec3IntergationService", ItemName="string")]
    public class ArrayOfString : System.Collections.Generic.List<string> {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.AlarusSerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="BaseObject", Namespace="http://parsec.ru/Parsec3IntergationService")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.WorktimeInterval))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ScheduleFix))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Schedule))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ScheduleDay))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.BaseOrgUnit))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.OrgUnit))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.AccessSchedule))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.SubAccessGroup))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Domain))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ExtraFieldValue))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Holiday))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.EventObject))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Event))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.TimeInterval))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.PersonScheduleFix))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.HardwareState))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Identifier))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.IdentifierTemp))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.WorktimeSchedule))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.BaseIdentifier))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.StockIdentifier))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.Person))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.PersonWithPhoto))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.BasePerson))]
    public class BaseObject : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.AlarusSerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="BaseOrgUnit", Namespace="http://parsec.ru/Parsec3IntergationService")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.OrgUnit))]
    public class BaseOrgUnit : ParsecService.BaseObject {
        
        private System.Guid IDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NAMEField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DESCField;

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
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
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
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.AlarusSerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="OrgUnit", Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class OrgUnit : ParsecService.BaseOrgUnit {
        
        private System.Guid PARENT_IDField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid PARENT_ID {
            get {
                return this.PARENT_IDField;
            }
            set {
                if ((this.PARENT_IDField.Equals(value) != true)) {
                    this.PARENT_IDField = value;
                    this.RaisePropertyChanged("PARENT_ID");
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.AlarusSerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ScheduleDay", Namespace="http://parsec.ru/Parsec3IntergationService")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.ScheduleFix))]
    public class ScheduleDay : ParsecService.BaseObject {
        
        private System.DateTime DATEField;
        
        private int INDEXField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ParsecService.TimeInterval[] INTERVALSField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.DateTime DATE {
            get {
                return this.DATEField;
            }
            set {
                if ((this.DATEField.Equals(value) != true)) {
                    this.DATEField = value;
                    this.RaisePropertyChanged("DATE");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int INDEX {
            get {
                return this.INDEXField;
            }
            set {
                if ((this.INDEXField.Equals(value) != true)) {
                    this.INDEXField = value;
                    this.RaisePropertyChanged("INDEX");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public ParsecService.TimeInterval[] INTERVALS {
            get {
                return this.INTERVALSField;
            }
            set {
                if ((object.ReferenceEquals(this.INTERVALSField, value) != true)) {
                    this.INTERVALSField = value;
                    this.RaisePropertyChanged("INTERVALS");
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.AlarusSerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="TimeInterval", Namespace="http://parsec.ru/Parsec3IntergationService")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ParsecService.WorktimeInterval))]
    public class TimeInterval : ParsecService.BaseObject {
        
        private System.DateTime STARTField;
        
        private System.DateTime ENDField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.DateTime START {
            get {
                return this.STARTField;
            }
            set {
                if ((this.STARTField.Equals(value) != true)) {
                    this.STARTField = value;
                    this.RaisePropertyChanged("START");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public System.DateTime END {
            get {
                return this.ENDField;
            }
            set {
                if ((this.ENDField.Equals(value) != true)) {
                    this.ENDField = value;
                    this.RaisePropertyChanged("END");
                }
            }
        }
    }
}
