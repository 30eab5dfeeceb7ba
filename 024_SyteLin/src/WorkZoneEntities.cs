// Written from WorkZonesAccessPointSlimInfo (Entity.RestService.Saving.cs), which derives from the one and holds the
// other: a work zone's access point's data contracts that stand nowhere else.
using System.Runtime.Serialization;

[DataContract(Name = "WorkZonesAccessPointBase", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking")]
public class WorkZonesAccessPointBase
{
}

[DataContract(Name = "AccessPointDriverInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking")]
public class AccessPointDriverInfo
{
}
