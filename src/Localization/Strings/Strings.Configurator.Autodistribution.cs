/*
 * Exposes the autodistribution texts as read-only getters; each one passes its fixed dotted key to
 * LocalizationManager.Instance.Translate on every read and returns the result without storing it.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static class Autodistribution
        {
            /// <summary>
            /// The key is a string literal rather than built from the member name, so renaming this
            /// property leaves its lookup key unchanged.
            /// </summary>
            public static string AutodistributionErrorSource
            {
                get { return LocalizationManager.Instance.Translate("Configurator.Autodistribution.AutodistributionErrorSource"); }
            }

            public static string AutodistributionErrorsHeader
            {
                get { return LocalizationManager.Instance.Translate("Configurator.Autodistribution.AutodistributionErrorsHeader"); }
            }

            public static string AutoDistributionWaitDialogMessage
            {
                get { return LocalizationManager.Instance.Translate("Configurator.Autodistribution.AutoDistributionWaitDialogMessage"); }
            }
        }
    }
}
