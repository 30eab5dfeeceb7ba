/*
 * Supplies SDK texts, such as port states, an input port label and default names for zones and
 * shelves, through static getters. Each getter forwards one fixed key to
 * LocalizationManager.Instance.Translate. Nothing is cached, so each property read is a separate
 * call on the shared instance.
 */
namespace Localization.Strings
{
    /// <summary>
    /// This class has no nested classes, so its keys have only two parts,
    /// "BrirarelSDK.&lt;property&gt;".
    /// </summary>
    public static class BrirarelSDK
    {
        public static string CameraPortId
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelSDK.CameraPortId"); }
        }

        public static string CameraPortValue
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelSDK.CameraPortValue"); }
        }

        /// <summary>
        /// PortActivated and PortDeactivated are separate keys; this class keeps no flag and never
        /// chooses between them.
        /// </summary>
        public static string PortActivated
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelSDK.PortActivated"); }
        }

        public static string PortDeactivated
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelSDK.PortDeactivated"); }
        }

        public static string InputPort
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelSDK.InputPort"); }
        }

        public static string MDEventZoneNum
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelSDK.MDEventZoneNum"); }
        }

        /// <summary>
        /// ZoneDefaultName and ShelfDefaultName return only the translated text; no number or
        /// suffix is added to a default name here.
        /// </summary>
        public static string ZoneDefaultName
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelSDK.ZoneDefaultName"); }
        }

        public static string EstablishedAnalogCameraConnection
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelSDK.EstablishedAnalogCameraConnection"); }
        }

        public static string ShelfDefaultName
        {
            get { return LocalizationManager.Instance.Translate(@"BrirarelSDK.ShelfDefaultName"); }
        }
    }
}
