namespace Localization.Strings {
    
    
    public static partial class GUI {
        
        public static partial class SslCertificate {
            
            public static string NotificationShortText {
                get {
                    return LocalizationManager.Instance.Translate("GUI.SslCertificate.NotificationShortText");
                }
            }
            
            public static string NotificationFullText {
                get {
                    return LocalizationManager.Instance.Translate("GUI.SslCertificate.NotificationFullText");
                }
            }
            
            public static class MultiAcceptCertificatesWindow {
                public static string ServerNameColumn {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.SslCertificate.MultiAcceptCertificatesWindow.ServerNameColumn");
                    }
                }
                
                public static string CertificateStatusColumn {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.SslCertificate.MultiAcceptCertificatesWindow.CertificateStatusColumn");
                    }
                }
                
                public static string AcceptOneButton {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.SslCertificate.MultiAcceptCertificatesWindow.AcceptOneButton");
                    }
                }
                
                public static string RejectOneButton {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.SslCertificate.MultiAcceptCertificatesWindow.RejectOneButton");
                    }
                }
                
                public static string ShowOneInfoButton {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.SslCertificate.MultiAcceptCertificatesWindow.ShowOneInfoButton");
                    }
                }
                
                public static string AcceptAllButton {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.SslCertificate.MultiAcceptCertificatesWindow.AcceptAllButton");
                    }
                }
                
                public static string MultiAcceptCertificatesWindowHeader {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.SslCertificate.MultiAcceptCertificatesWindow.MultiAcceptCertificatesWindowHeader");
                    }
                }
                
                public static string CloseButton {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.SslCertificate.MultiAcceptCertificatesWindow.CloseButton");
                    }
                }
                
                public static string CertificateAccepted {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.SslCertificate.MultiAcceptCertificatesWindow.CertificateAccepted");
                    }
                }
                
                public static string CertificateRejected {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.SslCertificate.MultiAcceptCertificatesWindow.CertificateRejected");
                    }
                }
            }
        }
        
        public static class ClientViews {
            
            public static string ViewCopy {
                get {
                    return LocalizationManager.Instance.Translate("GUI.ClientViews.ViewCopy");
                }
            }
            
            public static string NonEditableView {
                get {
                    return LocalizationManager.Instance.Translate("GUI.ClientViews.NonEditableView");
                }
            }
            
            public static string MyLocalView {
                get {
                    return LocalizationManager.Instance.Translate("GUI.ClientViews.MyLocalView");
                }
            }
            
            public static string NewViewCreated {
                get {
                    return LocalizationManager.Instance.Translate("GUI.ClientViews.NewViewCreated");
                }
            }
            
            public static string DeleteView {
                get {
                    return LocalizationManager.Instance.Translate("GUI.ClientViews.DeleteView");
                }
            }
            
            public static string CamerasCount {
                get {
                    return LocalizationManager.Instance.Translate("GUI.ClientViews.CamerasCount");
                }
            }
            
            public static string NounCameras {
                get {
                    return LocalizationManager.Instance.Translate("GUI.ClientViews.NounCameras");
                }
            }
            
            public static string EmptyViewWithAlarmCell {
                get {
                    return LocalizationManager.Instance.Translate("GUI.ClientViews.EmptyViewWithAlarmCell");
                }
            }
        }
        
        public static class PluginLicensing {
            
            public static string TrialLicenseExpiringNotificationShortText {
                get {
                    return LocalizationManager.Instance.Translate("GUI.PluginLicensing.TrialLicenseExpiringNotificationShortText");
                }
            }
            
            public static string CompletePlateRecogTrialLicenseExpiringNotificationDescriptionHeader {
                get {
                    return LocalizationManager.Instance.Translate("GUI.PluginLicensing.CompletePlateRecogTrialLicenseExpiringNotificationDescriptionH" +
                            "eader");
                }
            }
            
            public static string OnServer {
                get {
                    return LocalizationManager.Instance.Translate("GUI.PluginLicensing.OnServer");
                }
            }
        }
        
        public static class GIS {
            
            public static string GisFeatureHeader {
                get {
                    return LocalizationManager.Instance.Translate("GUI.GIS.GisFeatureHeader");
                }
            }
            
            public static string OpenCameraOnGis {
                get {
                    return LocalizationManager.Instance.Translate("GUI.GIS.OpenCameraOnGis");
                }
            }
            
            public static class ChannelsSelector {
                public static string FocusOnMap {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.GIS.ChannelsSelector.FocusOnMap");
                    }
                }
                
                public static string AddIoItem {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.GIS.ChannelsSelector.AddIoItem");
                    }
                }
                
                public static string EditIoItem {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.GIS.ChannelsSelector.EditIoItem");
                    }
                }
            }
            
            public static class MainView {
                public static string SensorExistsWarning {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.GIS.MainView.SensorExistsWarning");
                    }
                }
                
                public static string RemoveObjectConfirmation {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.GIS.MainView.RemoveObjectConfirmation");
                    }
                }
                
                public static string RemoveAllObjectsConfirmation {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.GIS.MainView.RemoveAllObjectsConfirmation");
                    }
                }
                
                public static string CameraExistsWarning {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.GIS.MainView.CameraExistsWarning");
                    }
                }
                
                public static string NewLocation {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.GIS.MainView.NewLocation");
                    }
                }
                
                public static string DeviceIsNotOnMapWarning {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.GIS.MainView.DeviceIsNotOnMapWarning");
                    }
                }
            }
            
            public static class States {
                public static string ConnectionErrorDeviceStatus {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.GIS.States.ConnectionErrorDeviceStatus");
                    }
                }
                
                public static string NormalDeviceStatus {
                    get {
                        return LocalizationManager.Instance.Translate("GUI.GIS.States.NormalDeviceStatus");
                    }
                }
            }
        }
        
        public static class Validator {
            
            public static string ErrorFolderPath {
                get {
                    return LocalizationManager.Instance.Translate("GUI.Validator.ErrorFolderPath");
                }
            }
        }
        
        public static class AlarmAcceptor {
            
            public static string WindowTitle {
                get {
                    return LocalizationManager.Instance.Translate("GUI.AlarmAcceptor.WindowTitle");
                }
            }
            
            public static string Confirm {
                get {
                    return LocalizationManager.Instance.Translate("GUI.AlarmAcceptor.Confirm");
                }
            }
        }
        
        public static class DigitalSignature {
            
            public static string CertificatePrivateKeyNotFound {
                get {
                    return LocalizationManager.Instance.Translate("GUI.DigitalSignature.CertificatePrivateKeyNotFound");
                }
            }
        }
        
        public static class HardwareAcceleration {
            
            public static string QuestionAboutDisabling {
                get {
                    return LocalizationManager.Instance.Translate("GUI.HardwareAcceleration.QuestionAboutDisabling");
                }
            }
            
            public static string AditionalHint {
                get {
                    return LocalizationManager.Instance.Translate("GUI.HardwareAcceleration.AditionalHint");
                }
            }
            
            public static string QuestionAboutDisablingHardwareAcceleration {
                get {
                    return LocalizationManager.Instance.Translate("GUI.HardwareAcceleration.QuestionAboutDisablingHardwareAcceleration");
                }
            }
            
            public static string UpdatingVideoCardDriverHint {
                get {
                    return LocalizationManager.Instance.Translate("GUI.HardwareAcceleration.UpdatingVideoCardDriverHint");
                }
            }
            
            public static string QuestionAboutEnabling {
                get {
                    return LocalizationManager.Instance.Translate("GUI.HardwareAcceleration.QuestionAboutEnabling");
                }
            }
            
            public static string VideoCardOneDriverHint {
                get {
                    return LocalizationManager.Instance.Translate("GUI.HardwareAcceleration.VideoCardOneDriverHint");
                }
            }
            
            public static string VideoCardsDriversHint {
                get {
                    return LocalizationManager.Instance.Translate("GUI.HardwareAcceleration.VideoCardsDriversHint");
                }
            }
            
            public static string DisableHardwareAccelerationHint {
                get {
                    return LocalizationManager.Instance.Translate("GUI.HardwareAcceleration.DisableHardwareAccelerationHint");
                }
            }
        }
        
        public static class FragmentsMode {
            
            public static string FragmentsModeTitle {
                get {
                    return LocalizationManager.Instance.Translate("GUI.FragmentsMode.FragmentsModeTitle");
                }
            }
            
            public static string FragmentsModeExitMenuItem {
                get {
                    return LocalizationManager.Instance.Translate("GUI.FragmentsMode.FragmentsModeExitMenuItem");
                }
            }
        }
    }
}
