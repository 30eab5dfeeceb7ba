/*
 * Fourteen read-only texts live here, under Configurator.RecordingShedule. Each getter hands a
 * literal key to LocalizationManager.Instance.Translate and returns what comes back, with no
 * caching or checks. Seven of them, CopyFrom0 to CopyFrom6, differ only by a trailing digit in
 * both name and key. Translate receives the literal, not the class name, so the spelling Shedule
 * in the keys stays even if the class is renamed.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        /// <summary>
        /// Not nested in ScheduleWizardFolder, so each key is Configurator.RecordingShedule
        /// followed by the property name.
        /// </summary>
        public static class RecordingShedule
        {
            public static string RecordAlways
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.RecordingShedule.RecordAlways");
                }
            }

            /// <summary>
            /// RecordByDetectionAndEvent and RecordByEvent are distinct keys, even though one name
            /// contains the other's words.
            /// </summary>
            public static string RecordByDetectionAndEvent
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.RecordingShedule.RecordByDetectionAndEvent");
                }
            }

            public static string RecordByEvent
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.RecordingShedule.RecordByEvent");
                }
            }

            public static string RecordTypes
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.RecordingShedule.RecordTypes");
                }
            }

            /// <summary>
            /// RecordHint and RecordTypesHelp are separate lookups, and neither getter combines
            /// texts.
            /// </summary>
            public static string RecordHint
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.RecordingShedule.RecordHint");
                }
            }

            public static string RecordShedule
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.RecordingShedule.RecordShedule");
                }
            }

            /// <summary>
            /// CopyFrom0 through CopyFrom6 are seven fixed keys with the digits 0 to 6. There is no
            /// indexed accessor, so code that picks one by a number must map that number to a
            /// property itself.
            /// </summary>
            public static string CopyFrom0
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.RecordingShedule.CopyFrom0");
                }
            }

            public static string CopyFrom1
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.RecordingShedule.CopyFrom1");
                }
            }

            public static string CopyFrom2
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.RecordingShedule.CopyFrom2");
                }
            }

            public static string CopyFrom3
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.RecordingShedule.CopyFrom3");
                }
            }

            public static string CopyFrom4
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.RecordingShedule.CopyFrom4");
                }
            }

            public static string CopyFrom5
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.RecordingShedule.CopyFrom5");
                }
            }

            public static string CopyFrom6
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.RecordingShedule.CopyFrom6");
                }
            }

            /// <summary>
            /// The RecordTypesHelp key begins with the RecordTypes key, but each getter passes its
            /// own whole literal.
            /// </summary>
            public static string RecordTypesHelp
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.RecordingShedule.RecordTypesHelp");
                }
            }
        }
    }
}
