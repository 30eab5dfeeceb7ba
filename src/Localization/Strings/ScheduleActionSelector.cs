/*
 * Two read-only texts live here, under Configurator.ScheduleWizardFolder.ScheduleActionSelector.
 * Each getter passes its literal key to LocalizationManager.Instance.Translate and returns the
 * result directly.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static partial class ScheduleWizardFolder
        {
            public static class ScheduleActionSelector
            {
                public static string ActionIncorrectConfigured
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleActionSelector.ActionIncorrectConfigured");
                    }
                }

                /// <summary>
                /// The Title key extends the key above with a suffix, yet each getter sends its own
                /// full literal.
                /// </summary>
                public static string ActionIncorrectConfiguredTitle
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleActionSelector.ActionIncorrectConfiguredTitle");
                    }
                }
            }
        }
    }
}
