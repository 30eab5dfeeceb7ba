/*
 * Three read-only texts live here, under Configurator.ReplicationShedulEditor. Each getter passes
 * its literal key to LocalizationManager.Instance.Translate and returns the result unchanged.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static class ReplicationShedulEditor
        {
            public static string ReplicationSettings
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ReplicationShedulEditor.ReplicationSettings");
                }
            }

            public static string IsReplicateEvents
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ReplicationShedulEditor.IsReplicateEvents");
                }
            }

            /// <summary>
            /// The key copies the class name's spelling, ReplicationShedulEditor. Renaming the
            /// class would leave this lookup on the old path.
            /// </summary>
            public static string ErrorChecksForReplicationParameter
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ReplicationShedulEditor.ErrorChecksForReplicationParameter");
                }
            }
        }
    }
}
