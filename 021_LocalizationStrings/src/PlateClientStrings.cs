namespace Localization.Strings
{
    /// <summary>The texts 091's car catalogue window reads that no other strings class holds (keys by their path).</summary>
    public static partial class AutoVPRSPlugin
    {
        public static partial class CarCatalog
        {
            public static string GroupsEditing
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.GroupsEditing"); }
            }

            public static string AddRecordToCatalog
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.AddRecordToCatalog"); }
            }

            public static string SureRemoveCatalog
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.SureRemoveCatalog"); }
            }

            public static string CardEditing
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.CardEditing"); }
            }

            public static string ErorrTheSamePlate
            {
                get { return LocalizationManager.Instance.Translate(@"AutoVPRSPlugin.CarCatalog.ErorrTheSamePlate"); }
            }
        }
    }
}
