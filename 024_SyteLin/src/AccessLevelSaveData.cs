using System.Runtime.Serialization;

/// <summary>
/// Access level as saved: the base of AcsAccessLevelSlimInfo and a known type of AcsAccessLevelSlimBase (used by those two;
/// no member is read).
/// </summary>
[DataContract (Name = "AccessLevelSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels")]
public class AccessLevelSaveData : AcsAccessLevelSlimBase
{
}
