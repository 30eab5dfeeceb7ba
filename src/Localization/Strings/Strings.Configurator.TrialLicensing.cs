/*
 * Groups the trial-licence texts into two nested static classes, one used by the activation window
 * and one by the licence information view. Every property is a getter that passes a hard-coded key
 * of the form Configurator.TrialLicensing.<class>.<property> to
 * LocalizationManager.Instance.Translate and returns whatever comes back. No state lives here, so
 * each read repeats the lookup and there is no call order to respect. The keys are literals, not
 * derived from member names, so a rename must change the key by hand to keep pointing at the same
 * entry.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {   /// <summary>
        /// " Пробные лицензии
        /// </summary>
        public static class TrialLicensing
        {
            /// <summary>
            /// " ActivateTrialLicense
            /// </summary>
            public static class ActivateTrialLicense
            {
                /// <summary>
                /// Each access runs a fresh lookup; a caller that keeps the returned string holds
                /// only the result of that one call.
                /// </summary>
                public static string TestContactText
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.ActivateTrialLicense.TestContactText"); }
                }

                /// <summary>
                /// Shares its property name with TrialLicenseInfo.TrialInfoType further down, but
                /// the keys differ in the nested-class segment (ActivateTrialLicense versus
                /// TrialLicenseInfo), so the two can resolve to different texts.
                /// </summary>
                public static string TrialInfoType
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.ActivateTrialLicense.TrialInfoType"); }
                }

                /// <summary>
                /// PhoneContactType and EmailContactType are separate keys, one per contact kind,
                /// and each is fetched on its own.
                /// </summary>
                public static string PhoneContactType
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.ActivateTrialLicense.PhoneContactType"); }
                }

                /// <summary>
                /// Adding another contact kind means adding a new property with its own key;
                /// nothing here enumerates the existing ones.
                /// </summary>
                public static string EmailContactType
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.ActivateTrialLicense.EmailContactType"); }
                }

                /// <summary>
                /// " Активировать 14-ти дневную пробную лицензию на видеоаналитику
                /// </summary>
                public static string WindowName
                {
                    // Returned exactly as the translator gives it, with no formatting or trimming
                    // in this getter.
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.ActivateTrialLicense.WindowName"); }
                }

                /// <summary>
                /// This getter inserts no value into the text; any number shown alongside it has to
                /// be supplied by the caller.
                /// </summary>
                public static string TrialInfoDaysExpire
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.ActivateTrialLicense.TrialInfoDaysExpire"); }
                }

                /// <summary>
                /// " На виртуальной машине нельзя активировать пробную лицензию. Попробуйте выполнить это на физической машине.
                /// </summary>
                public static string TrialLicenseOnVmWarning
                {
                    // Looked up under its own key like its neighbours; the getter itself checks
                    // nothing about the machine it runs on.
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.ActivateTrialLicense.TrialLicenseOnVmWarning"); }
                }

                /// <summary>
                /// " Ошибка активации пробной лицензии на видеоаналитику
                /// </summary>
                public static string TrialLicenseInstallError
                {
                    // Only a text lookup; raising or reporting the error is left entirely to the
                    // code that reads it.
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.ActivateTrialLicense.TrialLicenseInstallError"); }
                }
            }

            /// <summary>
            /// " TrialLicenseInfo
            /// </summary>
            public static class TrialLicenseInfo
            {
                /// <summary>
                /// " Для покупки или продления лицензии обратитесь к менеджеру, указав данные на вкладке Пробные лицензии на вкладке О программе.\nПодробности и расчет стоимости лицензий
                /// </summary>
                public static string BuyText
                {
                    // The documented text contains a \n sequence; whether that ends up as a line
                    // break depends on the stored entry and on how the caller displays it, not on
                    // this getter.
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.TrialLicenseInfo.BuyText"); }
                }

                /// <summary>
                /// Counterpart of ActivateTrialLicense.TrialInfoType; the TrialLicenseInfo segment
                /// in the key keeps the two entries apart.
                /// </summary>
                public static string TrialInfoType
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.TrialLicenseInfo.TrialInfoType"); }
                }

                /// <summary>
                /// ParkingType and RoadType are two independent keys; nothing ties them together
                /// except the naming.
                /// </summary>
                public static string ParkingType
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.TrialLicenseInfo.ParkingType"); }
                }

                public static string RoadType
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.TrialLicenseInfo.RoadType"); }
                }

                /// <summary>
                /// ParkingFps, ParkingSpeed, RoadFps and RoadSpeed form a two-by-two set of keys
                /// (type times measure), each looked up separately, so a new type needs its own Fps
                /// and Speed pair of properties and keys.
                /// </summary>
                public static string ParkingFps
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.TrialLicenseInfo.ParkingFps"); }
                }

                /// <summary>
                /// Differs from ParkingFps only in the last key segment, so a typo there would
                /// silently point at another entry.
                /// </summary>
                public static string ParkingSpeed
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.TrialLicenseInfo.ParkingSpeed"); }
                }

                /// <summary>
                /// Same pattern as the parking pair, with Road in place of Parking in the key.
                /// </summary>
                public static string RoadFps
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.TrialLicenseInfo.RoadFps"); }
                }

                /// <summary>
                /// Last of the four type-and-measure keys.
                /// </summary>
                public static string RoadSpeed
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.TrialLicenseInfo.RoadSpeed"); }
                }

                /// <summary>
                /// " На один Brirarel Server лицензия одна
                /// </summary>
                public static string OneLicenseOnServer
                {
                    // Final key of this class, read through the same Instance property as the
                    // others on every access.
                    get { return LocalizationManager.Instance.Translate("Configurator.TrialLicensing.TrialLicenseInfo.OneLicenseOnServer"); }
                }
            }
        }
    }
}
