namespace Localization.Strings {
    
    
    public static class IpCam {
        
        public static string OverlayConstant {
            get {
                return LocalizationManager.Instance.Translate("IpCam.OverlayConstant");
            }
        }
        
        public static string OverlayText {
            get {
                return LocalizationManager.Instance.Translate("IpCam.OverlayText");
            }
        }
        
        public static string OverlayFont {
            get {
                return LocalizationManager.Instance.Translate("IpCam.OverlayFont");
            }
        }
        
        public static string OverlayColor {
            get {
                return LocalizationManager.Instance.Translate("IpCam.OverlayColor");
            }
        }
        
        public static string OverlayDateTime {
            get {
                return LocalizationManager.Instance.Translate("IpCam.OverlayDateTime");
            }
        }
        
        public static string OverlayDynamic {
            get {
                return LocalizationManager.Instance.Translate("IpCam.OverlayDynamic");
            }
        }
        
        public static string OverlayAddress {
            get {
                return LocalizationManager.Instance.Translate("IpCam.OverlayAddress");
            }
        }
        
        public static string AlternativeStreamEnabled {
            get {
                return LocalizationManager.Instance.Translate("IpCam.AlternativeStreamEnabled");
            }
        }
        
        public static string ConverterIsEnabled {
            get {
                return LocalizationManager.Instance.Translate("IpCam.ConverterIsEnabled");
            }
        }
        
        public static string EnablePreview {
            get {
                return LocalizationManager.Instance.Translate("IpCam.EnablePreview");
            }
        }
        
        public static string ServiceIsEnabled {
            get {
                return LocalizationManager.Instance.Translate("IpCam.ServiceIsEnabled");
            }
        }
        
        public static string Compression {
            get {
                return LocalizationManager.Instance.Translate("IpCam.Compression");
            }
        }
        
        public static string Rotation {
            get {
                return LocalizationManager.Instance.Translate("IpCam.Rotation");
            }
        }
        
        public static string Fps {
            get {
                return LocalizationManager.Instance.Translate("IpCam.Fps");
            }
        }
        
        public static string Port {
            get {
                return LocalizationManager.Instance.Translate("IpCam.Port");
            }
        }
        
        public static string IsHideMode {
            get {
                return LocalizationManager.Instance.Translate("IpCam.IsHideMode");
            }
        }
        
        public static string MessageErrorNoCamera {
            get {
                return LocalizationManager.Instance.Translate("IpCam.MessageErrorNoCamera");
            }
        }
        
        public static string AppSettings {
            get {
                return LocalizationManager.Instance.Translate("IpCam.AppSettings");
            }
        }
        
        public static string InputDevicesSettings {
            get {
                return LocalizationManager.Instance.Translate("IpCam.InputDevicesSettings");
            }
        }
        
        public static string InputDeviceSettings {
            get {
                return LocalizationManager.Instance.Translate("IpCam.InputDeviceSettings");
            }
        }
        
        public static string OverlaySettings {
            get {
                return LocalizationManager.Instance.Translate("IpCam.OverlaySettings");
            }
        }
        
        public static string PreviewDisabled {
            get {
                return LocalizationManager.Instance.Translate("IpCam.PreviewDisabled");
            }
        }
        
        public static string StoppedConsole {
            get {
                return LocalizationManager.Instance.Translate("IpCam.StoppedConsole");
            }
        }
        
        public static string StartedConsole {
            get {
                return LocalizationManager.Instance.Translate("IpCam.StartedConsole");
            }
        }
        
        public static string UnknownArgs {
            get {
                return LocalizationManager.Instance.Translate("IpCam.UnknownArgs");
            }
        }
        
        public static string Starting {
            get {
                return LocalizationManager.Instance.Translate("IpCam.Starting");
            }
        }
        
        public static string Stopping {
            get {
                return LocalizationManager.Instance.Translate("IpCam.Stopping");
            }
        }
        
        public static string Hide {
            get {
                return LocalizationManager.Instance.Translate("IpCam.Hide");
            }
        }
        
        public static string Visible {
            get {
                return LocalizationManager.Instance.Translate("IpCam.Visible");
            }
        }
        
        public static string Capturers {
            get {
                return LocalizationManager.Instance.Translate("IpCam.Capturers");
            }
        }
        
        public static string Converters {
            get {
                return LocalizationManager.Instance.Translate("IpCam.Converters");
            }
        }
        
        public static string Senders {
            get {
                return LocalizationManager.Instance.Translate("IpCam.Senders");
            }
        }
        
        public static string ChangePort {
            get {
                return LocalizationManager.Instance.Translate("IpCam.ChangePort");
            }
        }
        
        public static string ServiceUsageIsEnabled {
            get {
                return LocalizationManager.Instance.Translate("IpCam.ServiceUsageIsEnabled");
            }
        }
        
        public static string SettingsChanged {
            get {
                return LocalizationManager.Instance.Translate("IpCam.SettingsChanged");
            }
        }
        
        public static string SettingsSaved {
            get {
                return LocalizationManager.Instance.Translate("IpCam.SettingsSaved");
            }
        }
        
        public static string PushSettings {
            get {
                return LocalizationManager.Instance.Translate("IpCam.PushSettings");
            }
        }
        
        public static string PushAddress {
            get {
                return LocalizationManager.Instance.Translate("IpCam.PushAddress");
            }
        }
        
        public static string PushLogin {
            get {
                return LocalizationManager.Instance.Translate("IpCam.PushLogin");
            }
        }
        
        public static string PushPassword {
            get {
                return LocalizationManager.Instance.Translate("IpCam.PushPassword");
            }
        }
        
        public static string PushEnabled {
            get {
                return LocalizationManager.Instance.Translate("IpCam.PushEnabled");
            }
        }
        
        public static string ChangePush {
            get {
                return LocalizationManager.Instance.Translate("IpCam.ChangePush");
            }
        }
        
        public static string PushChannelName {
            get {
                return LocalizationManager.Instance.Translate("IpCam.PushChannelName");
            }
        }
        
        public static string OverlayHeader {
            get {
                return LocalizationManager.Instance.Translate("IpCam.OverlayHeader");
            }
        }
        
        public static string InputDeviceHeader {
            get {
                return LocalizationManager.Instance.Translate("IpCam.InputDeviceHeader");
            }
        }
        
        public static string AppHeader {
            get {
                return LocalizationManager.Instance.Translate("IpCam.AppHeader");
            }
        }
        
        public static string PushHeader {
            get {
                return LocalizationManager.Instance.Translate("IpCam.PushHeader");
            }
        }
        
        public static string ColorAndFontSettings {
            get {
                return LocalizationManager.Instance.Translate("IpCam.ColorAndFontSettings");
            }
        }
    }
}
