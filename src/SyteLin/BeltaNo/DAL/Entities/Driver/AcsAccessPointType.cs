namespace SyteLin.BeltaNo.DAL.Entities.Driver
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Kind of an access point (MELREMEX_Driver_SaveData, the photo identification cell); nothing names a value.
    /// </summary>
    [DataContract]
    public enum AcsAccessPointType
    {
    }
}
