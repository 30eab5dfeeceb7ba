// The schedule entities' week and time of day (AcsWeekScheduleFull.Weeks, RGDayIntervals' times). The week is the global
// WeekFull (RusGuardProxy.Types_28.cs, contract "AcsWeekFull"); the time of day has the members of sources.cs's TimeOfDay
// (that file stays out).
namespace SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule {

    using System.Runtime.Serialization;

    [DataContract(Name="AcsWeekFull", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule")]
    public partial class AcsWeekFull : global::WeekFull { }

    [DataContract(Name="TimeOfDay", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule")]
    public partial struct TimeOfDay : IExtensibleDataObject {

        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember(IsRequired=true)]
        public int Hours { get; set; }

        [DataMember(IsRequired=true)]
        public int Minutes { get; set; }

        [DataMember(IsRequired=true)]
        public int Seconds { get; set; }
    }
}
