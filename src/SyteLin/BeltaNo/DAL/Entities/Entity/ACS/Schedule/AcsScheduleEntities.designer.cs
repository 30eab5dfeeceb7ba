namespace SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsDaySchedule", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.ACS.Schedule")]
    public partial class AcsDaySchedule : SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsScheduleBase {
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals DayIntervalsField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals DayIntervals {
            get {
                return this.DayIntervalsField;
            }
            set {
                this.DayIntervalsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsMultiDaySchedule", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.ACS.Schedule")]
    public partial class AcsMultiDaySchedule : SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsScheduleBase {
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals[] DayIntervalsField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals[] DayIntervals {
            get {
                return this.DayIntervalsField;
            }
            set {
                this.DayIntervalsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsWeekScheduleFull", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.ACS.Schedule")]
    public partial class AcsWeekScheduleFull : SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsScheduleBase {
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsWeekFull[] WeeksField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsWeekFull[] Weeks {
            get {
                return this.WeeksField;
            }
            set {
                this.WeeksField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsScheduleBase", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.ACS.Schedule")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsDaySchedule))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsMultiDaySchedule))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsWeekScheduleSlim))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsWeekScheduleFull))]
    public partial class AcsScheduleBase : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsScheduleBuiltInType BuiltInTypeField;
        
        private string CommentField;
        
        private System.Guid IDField;
        
        private bool IsRemovedField;
        
        private string NameField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsScheduleBuiltInType BuiltInType {
            get {
                return this.BuiltInTypeField;
            }
            set {
                this.BuiltInTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Comment {
            get {
                return this.CommentField;
            }
            set {
                this.CommentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid ID {
            get {
                return this.IDField;
            }
            set {
                this.IDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsRemoved {
            get {
                return this.IsRemovedField;
            }
            set {
                this.IsRemovedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsWeekScheduleSlim", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.ACS.Schedule")]
    public partial class AcsWeekScheduleSlim : SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsScheduleBase {
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsWeekSlim[] WeeksField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsWeekSlim[] Weeks {
            get {
                return this.WeeksField;
            }
            set {
                this.WeeksField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="RGDayIntervals", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.ACS.Schedule")]
    public partial class RGDayIntervals : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.RGTimeInterval[] TimeIntervalsField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.RGTimeInterval[] TimeIntervals {
            get {
                return this.TimeIntervalsField;
            }
            set {
                this.TimeIntervalsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="RGTimeInterval", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.ACS.Schedule")]
    public partial struct RGTimeInterval : System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.TimeOfDay EndTimeField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsTimeIntervalType IntervalTypeField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.TimeOfDay StartTimeField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.TimeOfDay EndTime {
            get {
                return this.EndTimeField;
            }
            set {
                this.EndTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsTimeIntervalType IntervalType {
            get {
                return this.IntervalTypeField;
            }
            set {
                this.IntervalTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.TimeOfDay StartTime {
            get {
                return this.StartTimeField;
            }
            set {
                this.StartTimeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsWeekSlim", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.ACS.Schedule")]
    public partial class AcsWeekSlim : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.Guid FridayField;
        
        private System.Guid MondayField;
        
        private System.Guid SaturdayField;
        
        private System.Guid SundayField;
        
        private System.Guid ThursdayField;
        
        private System.Guid TuesdayField;
        
        private System.Guid WednesdayField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Friday {
            get {
                return this.FridayField;
            }
            set {
                this.FridayField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Monday {
            get {
                return this.MondayField;
            }
            set {
                this.MondayField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Saturday {
            get {
                return this.SaturdayField;
            }
            set {
                this.SaturdayField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Sunday {
            get {
                return this.SundayField;
            }
            set {
                this.SundayField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Thursday {
            get {
                return this.ThursdayField;
            }
            set {
                this.ThursdayField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Tuesday {
            get {
                return this.TuesdayField;
            }
            set {
                this.TuesdayField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Wednesday {
            get {
                return this.WednesdayField;
            }
            set {
                this.WednesdayField = value;
            }
        }
    }
}
