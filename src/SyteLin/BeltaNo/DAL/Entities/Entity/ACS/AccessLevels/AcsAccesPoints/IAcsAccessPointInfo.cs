using System;

using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using SyteLin.BeltaNo.DAL.Entities.Driver;
using SyteLin.BeltaNo.DAL.Entities.Entity.ACS.BoxAccessLevel;
using SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints
{
    /// <summary>
    /// Представляет информацию о драйвере.
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"), DebuggerStepThrough, DataContract(Name = "AcsAccessPointDriverInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints")]
    public class AcsAccessPointDriverInfo : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;

        private AcsAccessPointType AccessPointTypeField;

        private Guid DriverIdField;

        private string DriverTypeField;

        private bool IsVirtualField;

        private string NameField;

        private Guid ServerIDField;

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
        public AcsAccessPointType AccessPointType
        {
            get
            {
                return this.AccessPointTypeField;
            }
            set
            {
                this.AccessPointTypeField = value;
            }
        }

        [DataMember]
        public Guid DriverId
        {
            get
            {
                return this.DriverIdField;
            }
            set
            {
                this.DriverIdField = value;
            }
        }

        [DataMember]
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

        [DataMember]
        public bool IsVirtual
        {
            get
            {
                return this.IsVirtualField;
            }
            set
            {
                this.IsVirtualField = value;
            }
        }

        [DataMember]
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

        [DataMember]
        public Guid ServerID
        {
            get
            {
                return this.ServerIDField;
            }
            set
            {
                this.ServerIDField = value;
            }
        }
    }

    /// <summary>
    /// Private (room) accesses base type.
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"), DebuggerStepThrough, DataContract(Name = "AcsAccessPointBase", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints"), KnownType(typeof(AcsAccessPointSlimInfo)), KnownType(typeof(AcsAccessPointSaveData))]
    public class AcsAccessPointBase : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;

        private bool? AntipassbackField;

        private ControllerIdentificationType ControllerIdentificationField;

        private string DescriptionField;

        private bool? IsGuardOffModeOnField;

        private bool? IsGuardOnModeOnField;

        private bool? IsLockModeOnField;

        private bool? IsMultiIdentificationField;

        private bool? IsOpenForALongTimeModeOnField;

        private MainIdentificationType MainIdentificationField;

        private ServerIdentificationType[] OrderedServerIdentificationField;

        /// <summary>
        /// Упорядоченная строковое представление идентификации
        /// </summary>
        private string OrderedServerIdentificationInStringField;

        private PassageByRuleOfTwoPersonsMode PassageByRuleOfTwoPersonsModeField;

        private bool? ServerAlcoFrameField;

        private bool? ServerFaceField;

        private bool? ServerVehicleField;

        private bool? UseHolidaysAndTransfersField;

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
        public bool? Antipassback
        {
            get
            {
                return this.AntipassbackField;
            }
            set
            {
                this.AntipassbackField = value;
            }
        }

        [DataMember]
        public ControllerIdentificationType ControllerIdentification
        {
            get
            {
                return this.ControllerIdentificationField;
            }
            set
            {
                this.ControllerIdentificationField = value;
            }
        }

        [DataMember]
        public string Description
        {
            get
            {
                return this.DescriptionField;
            }
            set
            {
                this.DescriptionField = value;
            }
        }

        [DataMember]
        public bool? IsGuardOffModeOn
        {
            get
            {
                return this.IsGuardOffModeOnField;
            }
            set
            {
                this.IsGuardOffModeOnField = value;
            }
        }

        [DataMember]
        public bool? IsGuardOnModeOn
        {
            get
            {
                return this.IsGuardOnModeOnField;
            }
            set
            {
                this.IsGuardOnModeOnField = value;
            }
        }

        [DataMember]
        public bool? IsLockModeOn
        {
            get
            {
                return this.IsLockModeOnField;
            }
            set
            {
                this.IsLockModeOnField = value;
            }
        }

        [DataMember]
        public bool? IsMultiIdentification
        {
            get
            {
                return this.IsMultiIdentificationField;
            }
            set
            {
                this.IsMultiIdentificationField = value;
            }
        }

        [DataMember]
        public bool? IsOpenForALongTimeModeOn
        {
            get
            {
                return this.IsOpenForALongTimeModeOnField;
            }
            set
            {
                this.IsOpenForALongTimeModeOnField = value;
            }
        }

        [DataMember]
        public MainIdentificationType MainIdentification
        {
            get
            {
                return this.MainIdentificationField;
            }
            set
            {
                this.MainIdentificationField = value;
            }
        }

        [DataMember]
        public ServerIdentificationType[] OrderedServerIdentification
        {
            get
            {
                return this.OrderedServerIdentificationField;
            }
            set
            {
                this.OrderedServerIdentificationField = value;
            }
        }

        [DataMember]
        public string OrderedServerIdentificationInString
        {
            get
            {
                return this.OrderedServerIdentificationInStringField;
            }
            set
            {
                this.OrderedServerIdentificationInStringField = value;
            }
        }

        [DataMember]
        public PassageByRuleOfTwoPersonsMode PassageByRuleOfTwoPersonsMode
        {
            get
            {
                return this.PassageByRuleOfTwoPersonsModeField;
            }
            set
            {
                this.PassageByRuleOfTwoPersonsModeField = value;
            }
        }

        [DataMember]
        public bool? ServerAlcoFrame
        {
            get
            {
                return this.ServerAlcoFrameField;
            }
            set
            {
                this.ServerAlcoFrameField = value;
            }
        }

        [DataMember]
        public bool? ServerFace
        {
            get
            {
                return this.ServerFaceField;
            }
            set
            {
                this.ServerFaceField = value;
            }
        }

        [DataMember]
        public bool? ServerVehicle
        {
            get
            {
                return this.ServerVehicleField;
            }
            set
            {
                this.ServerVehicleField = value;
            }
        }

        [DataMember]
        public bool? UseHolidaysAndTransfers
        {
            get
            {
                return this.UseHolidaysAndTransfersField;
            }
            set
            {
                this.UseHolidaysAndTransfersField = value;
            }
        }
    }

    /// <summary>
    /// Private (room) accesses light type object
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"), DebuggerStepThrough, DataContract(Name = "AcsAccessPointSlimInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints")]
    public class AcsAccessPointSlimInfo : AcsAccessPointBase
    {
        /// <summary>
        /// Access level identifier.
        /// </summary>
        private Guid AcsAccessLevelIdField;

        /// <summary>
        /// Drivers (description).
        /// </summary>
        private AcsAccessPointDriverInfo AcsAccessPointDriverInfoField;

        /// <summary>
        /// Access level for wicket.
        /// </summary>
        private AcsBoxAccessLevelSlimInfo BoxAccessLevelField;

        /// <summary>
        /// Identifier.
        /// </summary>
        private Guid IdField;

        private bool IsRemovedField;

        /// <summary>
        /// Schedule.
        /// </summary>
        private AcsScheduleSlimInfo ScheduleField;

        [DataMember]
        public Guid AcsAccessLevelId
        {
            get
            {
                return this.AcsAccessLevelIdField;
            }
            set
            {
                this.AcsAccessLevelIdField = value;
            }
        }

        [DataMember]
        public AcsAccessPointDriverInfo AcsAccessPointDriverInfo
        {
            get
            {
                return this.AcsAccessPointDriverInfoField;
            }
            set
            {
                this.AcsAccessPointDriverInfoField = value;
            }
        }

        [DataMember]
        public AcsBoxAccessLevelSlimInfo BoxAccessLevel
        {
            get
            {
                return this.BoxAccessLevelField;
            }
            set
            {
                this.BoxAccessLevelField = value;
            }
        }

        [DataMember]
        public Guid Id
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

        [DataMember]
        public bool IsRemoved
        {
            get
            {
                return this.IsRemovedField;
            }
            set
            {
                this.IsRemovedField = value;
            }
        }

        [DataMember]
        public AcsScheduleSlimInfo Schedule
        {
            get
            {
                return this.ScheduleField;
            }
            set
            {
                this.ScheduleField = value;
            }
        }
    }

    /// <summary>
    /// Private (room) accesses object for save data.
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"), DebuggerStepThrough, DataContract(Name = "AcsAccessPointSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints")]
    public class AcsAccessPointSaveData : AcsAccessPointBase
    {
        /// <summary>
        /// Access level for wicket.
        /// </summary>
        private Guid? AcsBoxAccessLevelIDField;

        /// <summary>
        /// Schedule identifier.
        /// </summary>
        private Guid ScheduleIdField;

        [DataMember]
        public Guid? AcsBoxAccessLevelID
        {
            get
            {
                return this.AcsBoxAccessLevelIDField;
            }
            set
            {
                this.AcsBoxAccessLevelIDField = value;
            }
        }

        [DataMember]
        public Guid ScheduleId
        {
            get
            {
                return this.ScheduleIdField;
            }
            set
            {
                this.ScheduleIdField = value;
            }
        }
    }
}
