namespace SyteLin.BeltaNo.DAL.Entities.Entity.StorageState {

    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DriverSettings", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.StorageState")]
    public partial class DriverSettings : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.Nullable<bool> AntipassbackField;
        
        private System.Nullable<bool> CardPlusAlcoFrameField;
        
        private System.Nullable<bool> CardPlusFaceField;
        
        private System.Nullable<bool> CardPlusVehicleField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.ControllerIdentificationType ControllerIdentificationField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsDaySchedule DayScheduleField;
        
        private DoorRelays DoorRelaysField;
        
        private System.Nullable<bool> IsGuardOffModeOnField;
        
        private System.Nullable<bool> IsGuardOnModeOnField;
        
        private System.Nullable<bool> IsLockModeOnField;
        
        private System.Nullable<bool> IsMultiIdentificationField;
        
        private System.Nullable<bool> IsOpenForALongTimeModeOnField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.MainIdentificationType MainIdentificationField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsMultiDaySchedule MultiDayScheduleField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.ServerIdentificationType[] OrderedServerIdentificationField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.PassageByRuleOfTwoPersonsMode PassageByRuleOfTwoPersonsModeField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsScheduleType ScheduleTypeField;
        
        private System.Nullable<bool> UseHolidaysAndTransfersField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsWeekScheduleFull WeekScheduleField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> Antipassback {
            get {
                return this.AntipassbackField;
            }
            set {
                this.AntipassbackField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> CardPlusAlcoFrame {
            get {
                return this.CardPlusAlcoFrameField;
            }
            set {
                this.CardPlusAlcoFrameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> CardPlusFace {
            get {
                return this.CardPlusFaceField;
            }
            set {
                this.CardPlusFaceField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> CardPlusVehicle {
            get {
                return this.CardPlusVehicleField;
            }
            set {
                this.CardPlusVehicleField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.ControllerIdentificationType ControllerIdentification {
            get {
                return this.ControllerIdentificationField;
            }
            set {
                this.ControllerIdentificationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsDaySchedule DaySchedule {
            get {
                return this.DayScheduleField;
            }
            set {
                this.DayScheduleField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DoorRelays DoorRelays {
            get {
                return this.DoorRelaysField;
            }
            set {
                this.DoorRelaysField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> IsGuardOffModeOn {
            get {
                return this.IsGuardOffModeOnField;
            }
            set {
                this.IsGuardOffModeOnField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> IsGuardOnModeOn {
            get {
                return this.IsGuardOnModeOnField;
            }
            set {
                this.IsGuardOnModeOnField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> IsLockModeOn {
            get {
                return this.IsLockModeOnField;
            }
            set {
                this.IsLockModeOnField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> IsMultiIdentification {
            get {
                return this.IsMultiIdentificationField;
            }
            set {
                this.IsMultiIdentificationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> IsOpenForALongTimeModeOn {
            get {
                return this.IsOpenForALongTimeModeOnField;
            }
            set {
                this.IsOpenForALongTimeModeOnField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.MainIdentificationType MainIdentification {
            get {
                return this.MainIdentificationField;
            }
            set {
                this.MainIdentificationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsMultiDaySchedule MultiDaySchedule {
            get {
                return this.MultiDayScheduleField;
            }
            set {
                this.MultiDayScheduleField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.ServerIdentificationType[] OrderedServerIdentification {
            get {
                return this.OrderedServerIdentificationField;
            }
            set {
                this.OrderedServerIdentificationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.PassageByRuleOfTwoPersonsMode PassageByRuleOfTwoPersonsMode {
            get {
                return this.PassageByRuleOfTwoPersonsModeField;
            }
            set {
                this.PassageByRuleOfTwoPersonsModeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsScheduleType ScheduleType {
            get {
                return this.ScheduleTypeField;
            }
            set {
                this.ScheduleTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> UseHolidaysAndTransfers {
            get {
                return this.UseHolidaysAndTransfersField;
            }
            set {
                this.UseHolidaysAndTransfersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsWeekScheduleFull WeekSchedule {
            get {
                return this.WeekScheduleField;
            }
            set {
                this.WeekScheduleField = value;
            }
        }
    }
}
