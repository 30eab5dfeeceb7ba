namespace Localization.Strings
{
    /// <summary>
    /// Keys here have three parts, "GardalorServer.&lt;class&gt;.&lt;property&gt;".
    /// </summary>
    public static class GardalorServer
    {
        public static string ArchiveCriticalProblemFound
        {
            get { return LocalizationManager.Instance.Translate(@"GardalorServer.ArchiveCriticalProblemFound"); }
        }

        public static string IncorrectConfigArchiveDriveDublicate
        {
            get { return LocalizationManager.Instance.Translate(@"GardalorServer.IncorrectConfigArchiveDriveDublicate"); }
        }

        public static string IncorrectConfigArchiveDriveNotExists
        {
            get { return LocalizationManager.Instance.Translate(@"GardalorServer.IncorrectConfigArchiveDriveNotExists"); }
        }

        public static string IncorrectConfigArchiveDriveNameDublicate
        {
            get { return LocalizationManager.Instance.Translate(@"GardalorServer.IncorrectConfigArchiveDriveNameDublicate"); }
        }

        public static string IncorrectConfigArchiveDriveConfFilesNotMatch
        {
            get { return LocalizationManager.Instance.Translate(@"GardalorServer.IncorrectConfigArchiveDriveConfFilesNotMatch"); }
        }

        public static string IncorrectConfigArchiveDriveConfFilesBlockedOrCorrupted
        {
            get { return LocalizationManager.Instance.Translate(@"GardalorServer.IncorrectConfigArchiveDriveConfFilesBlockedOrCorrupted"); }
        }

        public static string IncorrectConfigArchiveDriveConfFilesNotExists
        {
            get { return LocalizationManager.Instance.Translate(@"GardalorServer.IncorrectConfigArchiveDriveConfFilesNotExists"); }
        }

        /// <summary>
        /// The answers of the server's UPnP device to the Get1 and Set1 calls that fail.
        /// </summary>
        public static class McUpnpDevice
        {
            public static string GetIpThroughUpnpNotSupportedEditionMessage
            {
                get { return LocalizationManager.Instance.Translate(@"GardalorServer.McUpnpDevice.GetIpThroughUpnpNotSupportedEditionMessage"); }
            }

            public static string SetIpThroughUpnpNotSupportedEditionMessage
            {
                get { return LocalizationManager.Instance.Translate(@"GardalorServer.McUpnpDevice.SetIpThroughUpnpNotSupportedEditionMessage"); }
            }

            public static string AuthorizationErrorMessage
            {
                get { return LocalizationManager.Instance.Translate(@"GardalorServer.McUpnpDevice.AuthorizationErrorMessage"); }
            }

            public static string DataPackingErrorMessage
            {
                get { return LocalizationManager.Instance.Translate(@"GardalorServer.McUpnpDevice.DataPackingErrorMessage"); }
            }

            public static string UnexpectedErrorMessage
            {
                get { return LocalizationManager.Instance.Translate(@"GardalorServer.McUpnpDevice.UnexpectedErrorMessage"); }
            }
        }
    }
}
