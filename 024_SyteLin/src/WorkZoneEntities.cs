// A work zone's access point's data contracts that stand nowhere else: WorkZonesAccessPointSlimInfo
// (Entity.RestService.Saving.cs) derives from the one and holds the other.
using System.Runtime.Serialization;

[DataContract(Name = "WorkZonesAccessPointBase", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking")]
public class WorkZonesAccessPointBase
{
}

[DataContract(Name = "AccessPointDriverInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking")]
public class AccessPointDriverInfo
{
}
