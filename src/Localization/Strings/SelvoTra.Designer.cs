namespace Localization.Strings {
    
    
    public static class SelvoTra {
        
        public static class BackupWindow {
            public static string AvailableSpaceText {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.BackupWindow.AvailableSpaceText");
                }
            }
            
            public static string BackupingError {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.BackupWindow.BackupingError");
                }
            }
            
            public static string BackupingIsDone {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.BackupWindow.BackupingIsDone");
                }
            }
            
            public static string BackupingIsStopped {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.BackupWindow.BackupingIsStopped");
                }
            }
            
            public static string ClosingWhenBackupingProccesConfirm {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.BackupWindow.ClosingWhenBackupingProccesConfirm");
                }
            }
            
            public static string DirCreationError {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.BackupWindow.DirCreationError");
                }
            }
            
            public static string NoChannelsSelectedError {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.BackupWindow.NoChannelsSelectedError");
                }
            }
            
            public static string OutDirIsEmptyError {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.BackupWindow.OutDirIsEmptyError");
                }
            }
            
            public static string ProgressStatus {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.BackupWindow.ProgressStatus");
                }
            }
            
            public static string SetOutputFolderDialogDesc {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.BackupWindow.SetOutputFolderDialogDesc");
                }
            }
            
            public static string ErrorTimeSpan {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.BackupWindow.ErrorTimeSpan");
                }
            }
        }
        
        public static class MainWindow {
            public static string ChannelsTypeMain {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.MainWindow.ChannelsTypeMain");
                }
            }
            
            public static string ChannelsTypeOthers {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.MainWindow.ChannelsTypeOthers");
                }
            }
            
            public static string ChannelsTypeReserved {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.MainWindow.ChannelsTypeReserved");
                }
            }
            
            public static string ConvertationProcessError {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.MainWindow.ConvertationProcessError");
                }
            }
            
            public static string EmptyDirsError {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.MainWindow.EmptyDirsError");
                }
            }
            
            public static string NoSelectedDirsError {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.MainWindow.NoSelectedDirsError");
                }
            }
            
            public static string UnknownChannelName {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.MainWindow.UnknownChannelName");
                }
            }
            
            public static string ChannelsTypeSdCards {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.MainWindow.ChannelsTypeSdCards");
                }
            }
            
            public static string ChannelsTypeDuplicate {
                get {
                    return LocalizationManager.Instance.Translate("SelvoTra.MainWindow.ChannelsTypeDuplicate");
                }
            }
        }
    }
}
