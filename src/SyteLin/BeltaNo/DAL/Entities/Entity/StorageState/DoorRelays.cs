// The driver's door relays (DriverSettings.DoorRelays; nothing names a value).
namespace SyteLin.BeltaNo.DAL.Entities.Entity.StorageState {

    [System.Flags]
    public enum DoorRelays { }
}
