namespace Localization.Strings {
    
    
    public static class LicenceInstaller {
        
        public static class MainWindow {
            public static string BrowseButton {
                get {
                    return LocalizationManager.Instance.Translate("LicenceInstaller.MainWindow.BrowseButton");
                }
            }
            
            public static string ErrorBoxTitle {
                get {
                    return LocalizationManager.Instance.Translate("LicenceInstaller.MainWindow.ErrorBoxTitle");
                }
            }
            
            public static string FilePathLabel {
                get {
                    return LocalizationManager.Instance.Translate("LicenceInstaller.MainWindow.FilePathLabel");
                }
            }
            
            public static string InstallButton {
                get {
                    return LocalizationManager.Instance.Translate("LicenceInstaller.MainWindow.InstallButton");
                }
            }
            
            public static string InstallProcessError {
                get {
                    return LocalizationManager.Instance.Translate("LicenceInstaller.MainWindow.InstallProcessError");
                }
            }
            
            public static string InstallProcessException {
                get {
                    return LocalizationManager.Instance.Translate("LicenceInstaller.MainWindow.InstallProcessException");
                }
            }
            
            public static string LicenceFileNotFound {
                get {
                    return LocalizationManager.Instance.Translate("LicenceInstaller.MainWindow.LicenceFileNotFound");
                }
            }
            
            public static string LicenceInstalled {
                get {
                    return LocalizationManager.Instance.Translate("LicenceInstaller.MainWindow.LicenceInstalled");
                }
            }
            
            public static string OpenFileDialogFilter {
                get {
                    return LocalizationManager.Instance.Translate("LicenceInstaller.MainWindow.OpenFileDialogFilter");
                }
            }
            
            public static string WindowTitle {
                get {
                    return LocalizationManager.Instance.Translate("LicenceInstaller.MainWindow.WindowTitle");
                }
            }
        }
    }
}
