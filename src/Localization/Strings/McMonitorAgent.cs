/*
 * Supplies the monitor agent's texts: overload and error labels, mail subject texts and address
 * captions at the top level, plus two settings messages in a nested class. Each getter hands a
 * fixed key to LocalizationManager.Instance.Translate and returns the result without caching it.
 * Top-level keys have two parts, such as "McMonitorAgent.MailSubject", while SettingsControl keys
 * have three.
 */
namespace Localization.Strings
{
    public static class McMonitorAgent 
    {
        public static string LabelServerUrl
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.LabelServerUrl"); }
        }
        
        /// <summary>
        /// The overload and error labels are separate lookups with no shared state, so each one can
        /// be changed or removed without touching the others.
        /// </summary>
        public static string LabelCpuOverload
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.LabelCpuOverload"); }
        }
        
        public static string LabelRamOverload
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.LabelRamOverload"); }
        }
        
        public static string LabelNtwOverload
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.LabelNtwOverload"); }
        }
        
        public static string LabelCameraError
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.LabelCameraError"); }
        }
        
        public static string LabelRTError
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.LabelRTError"); }
        }
        
        public static string LabelArchiveError
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.LabelArchiveError"); }
        }
        
        public static string LabelIOError
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.LabelIOError"); }
        }
        
        public static string LabelDvrHddError
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.LabelDvrHddError"); }
        }
        
        public static string LabelIsAvailableError
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.LabelIsAvailableError"); }
        }
        
        /// <summary>
        /// MailSubject and SubjectCameraError come back exactly as translated, and no values are
        /// inserted into them here.
        /// </summary>
        public static string MailSubject
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.MailSubject"); }
        }
        
        public static string CameraAddress
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.CameraAddress"); }
        }
        
        public static string ServerAddress
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.ServerAddress"); }
        }
        
        public static string SubjectCameraError
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.SubjectCameraError"); }
        }

        /// <summary>
        /// This SettingsControl is not McMonitorClient.SettingsControl: its keys start with
        /// "McMonitorAgent.SettingsControl.", so the two sets are never confused.
        /// </summary>
        public static class SettingsControl
        {
            public static string ServerAddressIncorrectMsg
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.SettingsControl.ServerAddressIncorrectMsg"); }
            }
            
            public static string ServerAlreadyExistMsg
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorAgent.SettingsControl.ServerAlreadyExistMsg"); }
            }
        }


    }
}
