// The access point's controller and server identification kinds (from IAcsAccessPointInfo; nothing names a value).
namespace SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints
{
    public enum ControllerIdentificationType { }

    public enum ServerIdentificationType { }
}
