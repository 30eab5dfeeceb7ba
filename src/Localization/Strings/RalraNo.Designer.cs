namespace Localization.Strings {
    
    
    public static class RalraNo {
        
        public static string GuardianIsStarted {
            get {
                return LocalizationManager.Instance.Translate("RalraNo.GuardianIsStarted");
            }
        }
        
        public static string ProcessIsStarted {
            get {
                return LocalizationManager.Instance.Translate("RalraNo.ProcessIsStarted");
            }
        }
        
        public static string ProcessNotStarted {
            get {
                return LocalizationManager.Instance.Translate("RalraNo.ProcessNotStarted");
            }
        }
        
        public static string ResetElrabex {
            get {
                return LocalizationManager.Instance.Translate("RalraNo.ResetElrabex");
            }
        }
    }
}
