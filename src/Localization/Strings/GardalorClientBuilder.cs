namespace Localization.Strings
{
    public static partial class GUI
    {
        /// <summary>
        /// Holds a single text, under the key "GUI.GardalorClientBuilder.ServerTimeSynchronization".
        /// </summary>
        public static class GardalorClientBuilder
        {
            public static string ServerTimeSynchronization
            {
                get { return LocalizationManager.Instance.Translate("GUI.GardalorClientBuilder.ServerTimeSynchronization"); }
            }
        }
    }
}
