// A page of the access-control server's event log and one event of it, as the client's event operations, the events
// monitor, the message filters and RusGuardEvent use them. The entities the client only hands on have no members.
namespace CalraTec {
    using System;

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Log")]
    public partial class LogData {
        public long Count { get; set; }

        public LogMessage[] Messages { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Log")]
    public partial class LogMessage {
        public long Id { get; set; }

        public LogMsgType LogMessageType { get; set; }

        public LogMsgSubType LogMessageSubType { get; set; }

        public string Message { get; set; }

        public string Details { get; set; }

        public string DriverID { get; set; }

        public string DriverName { get; set; }

        public string EmployeeID { get; set; }

        public string EmployeeFirstName { get; set; }

        public string EmployeeSecondName { get; set; }

        public string EmployeeLastName { get; set; }

        public string EmployeeGroupId { get; set; }

        public string EmployeeGroupName { get; set; }

        public string EmployeeGroupFullName { get; set; }

        public string OperatorLogin { get; set; }

        public string OperatorFullName { get; set; }
    }

    public partial class LUser { }

    public partial class LUsersData { }

    public partial class LUserGroup { }

    public partial class LUserGroupsData { }

    public partial class ClaimInfo { }

    public partial class AcsEmployeeFaceVector { }

    public partial class EmployeesInfoData { }

    public partial class NotificationInfo { }

    public partial class Operation { }

    public partial class SavedFieldContext { }

    public partial class OwnerAdditionalFieldsValue { }

    public partial class PhotoOrder { }

    public partial class AdditionalFieldValue { }

    // Default (0): the value of a group or employee that names none; the XML and data contract serializers need a name for it.
    public enum EmployeeGroupType { Default = 0 }

    public enum EmployeeCategory { Default = 0 }

    public partial class LogMessageTypeSlimInfo {
        public LogMsgType LogMesssageType { get; set; }

        public string Name { get; set; }
    }

    public partial class LogMessageSubtypeSlimInfo {
        public LogMsgType LogMesssageType { get; set; }

        public LogMsgSubType LogMessageSubtype { get; set; }

        public string Name { get; set; }
    }

    public partial class LProperty { }

    public partial class AcsEmployeeSchedule { }

    public enum NotificationState { }

    public enum SectorAuthentication { }

    public enum BlockData { }

    public enum EmissionProtectionLevel { }

    public partial class AcsEmployeeFull {
        public string ID { get; set; }

        public string FirstName { get; set; }

        public string SecondName { get; set; }

        public string LastName { get; set; }

        public string EmployeeGroupID { get; set; }

        public bool IsRemoved { get; set; }
    }

    public partial class AcsEmployeePhotosInfo {
        public string Id { get; set; }

        public AcsEmployeePhotoInfo[] Photos { get; set; }
    }

    public partial class AcsEmployeePhotoInfo {
        public int PhotoNumber { get; set; }
    }

    public enum EmployeeImageType { }

    public partial class EmployeeViewFieldMetadata { }

    public partial class EmployeeShortInfo { }

    public partial class EmployeeInfo { }

    public partial class AcsKeyInfo { }

    public partial class Employee2OrganizationAssignmentFull { }

    public partial class DictionaryElementInfo { }

    public partial class LEmployeePositionsData { }

    public partial class LEmployeePositionInfo { }

    public enum CardTypeSortedColumn { }

    public partial class CardTypesInfoData { }

    // The entities the client's other pieces (.2, .4, .5, .6, .8) only hand on.
    public partial class AccessPointData { }

    public enum AccessPointSortType { }

    public partial class AcsAccessPointDriverInfo { }

    public partial class AcsAccessPointSlimInfo { }

    public partial class AcsAlcoGroupSlimInfo { }

    public partial class AcsBoxAccessLevelElementSlimInfo { }

    public partial class AcsConfiguratorInfo { }

    public partial class AcsCustomDay { }

    public partial class AcsDaySchedule { }

    public partial class AcsEmployee { }

    public partial class AcsMultiDaySchedule { }

    public partial class AcsVehicleSearched { }

    public partial class AcsWeekScheduleFull { }

    public partial class AcsWeekScheduleSlim { }

    public partial class AcsWorkDayWithTransfer { }

    public partial class BranchData { }

    public enum BranchSortedColumn { }

    public partial class CardTypeInfo { }

    public enum DictionaryElementSortedColumn { }

    public partial class DictionaryElementsInfoData { }


    public partial class EmployeeGroupForAlcoGroupFull { }

    public partial class EmployeePositionSlimInfo { }

    public enum GroupTypeSearch { }

    public partial class IncidentsFilter { }

    public partial class MELREMEX_Driver_SlimInfo { }

    public partial class MELREMEX_Slave_SlimInfo { }

    public partial class PhotoBank { }

    public partial class PhotoBankShort { }

    public partial class ReactionExecuteProgramActionSlimInfo { }

    public partial class ReactionFullInfo { }

    public partial class ReactionRecordVideoActionSlimInfo { }

    public partial class ReactionSendEmailActionSlimInfo { }

    public partial class ReactionSendSMSActionSlimInfo { }

    public partial class ReactionSlimInfo { }

    public enum SearchCondition { }

    public partial class UserPassFullData { }

    public enum VehicleTypeSearch { }

    public partial class Violation { }

    public enum WorkScheduleSortedColumn { }

    public partial class WorkSchedulesData { }

    public enum WorkSchedulesOwner { }

    public partial class WorkZoneSlimInfo { }

    public enum WorkZoneSortedColumn { }

    public partial class WorkZonesData { }

    public enum WorkZonesOwner { }

    public partial class WorkplaceInfo { }

    // The data contracts whose setters raise PropertyChanged.
    public partial class EmployeesInfoData2 : System.ComponentModel.INotifyPropertyChanged {
        /// <summary>The page's employees (Value).</summary>
        public AcsEmployeeSlim[] Employees => Value;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    public partial class AcsEmployeeSlim : System.ComponentModel.INotifyPropertyChanged {
        public string ID => Id;

        [System.Runtime.Serialization.DataMember]
        public string FirstName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string SecondName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string LastName { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    public partial class AcsEmployeeFaceVectorFull : System.ComponentModel.INotifyPropertyChanged {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}

// The photo identification cell's personal data (named here by SyteLin's cell and remote terminal entities).
namespace SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification
{
    public partial class PhotoidentificationPersonalData { }
}

// The box access level's slim info (named here by SyteLin's access point entity).
namespace SyteLin.BeltaNo.DAL.Entities.Entity.ACS.BoxAccessLevel
{
    public partial class AcsBoxAccessLevelSlimInfo { }
}

// The incident type dictionary element (DictionaryElementInfo's known kind; no member read).
namespace SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries
{
    [System.Runtime.Serialization.DataContract(Name = "IncidentTypeInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries")]
    public partial class IncidentTypeInfo : DictionaryElementInfo { }
}
