/*
 * Three read-only texts live here, under Configurator.PlansSize. Each getter passes a literal key
 * such as Configurator.PlansSize.PlansWidth to LocalizationManager.Instance.Translate and returns
 * the result, caching nothing.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static class PlansSize
        {
            /// <summary>
            /// PlansWidth and PlansLength are separate from the ObjectsWidthLabel and
            /// ObjectsLengthLabel keys in PlansImageEditor.
            /// </summary>
            public static string PlansWidth
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansSize.PlansWidth");
                }
            }

            public static string PlansLength
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansSize.PlansLength");
                }
            }

            public static string PlansSizeTitle
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansSize.PlansSizeTitle");
                }
            }
        }
    }

}
