namespace Localization.Strings {
    
    
    public static class LogPackUtil {
        
        public static class Window1 {
            public static string ChoosePathNotifyBox {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Window1.ChoosePathNotifyBox");
                }
            }
            
            public static string SaveFailedResultNotifyBox {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Window1.SaveFailedResultNotifyBox");
                }
            }
            
            public static string SaveFileDialogFilter {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Window1.SaveFileDialogFilter");
                }
            }
            
            public static string SaveFileDialogTitle {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Window1.SaveFileDialogTitle");
                }
            }
            
            public static string SaveSuccessResultNotifyBox {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Window1.SaveSuccessResultNotifyBox");
                }
            }
            
            public static string SaveConfiguration {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Window1.SaveConfiguration");
                }
            }
            
            public static string Analyzelogs {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Window1.Analyzelogs");
                }
            }
            
            public static string Logpacking {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Window1.Logpacking");
                }
            }
            
            public static string SaveSystemInfo {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Window1.SaveSystemInfo");
                }
            }
            
            public static string NeedRestart {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Window1.NeedRestart");
                }
            }
            
            public static string Restart {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Window1.Restart");
                }
            }
        }
        
        public static class PlotTypes {
            public static string TotalProcUsed {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.TotalProcUsed");
                }
            }
            
            public static string PrivateProcUsed {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.PrivateProcUsed");
                }
            }
            
            public static string PrivateMemoryUsed {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.PrivateMemoryUsed");
                }
            }
            
            public static string GcMemoryUsed {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.GcMemoryUsed");
                }
            }
            
            public static string ThreadsCount {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.ThreadsCount");
                }
            }
            
            public static string AnalyzedBinary {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.AnalyzedBinary");
                }
            }
            
            public static string EnqueuedBinary {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.EnqueuedBinary");
                }
            }
            
            public static string ShrinkedBinary {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.ShrinkedBinary");
                }
            }
            
            public static string WrittenBinary {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.WrittenBinary");
                }
            }
            
            public static string MainReceiveFr {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.MainReceiveFr");
                }
            }
            
            public static string MainNoFr {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.MainNoFr");
                }
            }
            
            public static string AltReceiveFr {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.AltReceiveFr");
                }
            }
            
            public static string AltNoFr {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.AltNoFr");
                }
            }
            
            public static string Saved {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.Saved");
                }
            }
            
            public static string MotionDetector {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.MotionDetector");
                }
            }
            
            public static string SecondAltReceiveFr {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.SecondAltReceiveFr");
                }
            }
            
            public static string SecondAltNoFr {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.SecondAltNoFr");
                }
            }
            
            public static string ThirdAltReceiveFr {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.ThirdAltReceiveFr");
                }
            }
            
            public static string ThirdAltNoFr {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.PlotTypes.ThirdAltNoFr");
                }
            }
        }
        
        public static class GraphVm {
            public static string DefaultPerformanceHeader {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.GraphVm.DefaultPerformanceHeader");
                }
            }
            
            public static string DefaultArchiveHeader {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.GraphVm.DefaultArchiveHeader");
                }
            }
            
            public static string DefaultChannelsInfoHeader {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.GraphVm.DefaultChannelsInfoHeader");
                }
            }
            
            public static string PerformanceFoundHeader {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.GraphVm.PerformanceFoundHeader");
                }
            }
            
            public static string ArchiveFoundHeader {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.GraphVm.ArchiveFoundHeader");
                }
            }
            
            public static string ChannelsInfoFoundHeader {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.GraphVm.ChannelsInfoFoundHeader");
                }
            }
            
            public static string PerformanceNotFoundHeader {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.GraphVm.PerformanceNotFoundHeader");
                }
            }
            
            public static string ArchiveNotFoundHeader {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.GraphVm.ArchiveNotFoundHeader");
                }
            }
            
            public static string ChannelsInfoNotFoundHeader {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.GraphVm.ChannelsInfoNotFoundHeader");
                }
            }
        }
        
        public static class LogViewerWindowVm {
            public static string FoldersNotFound {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.LogViewerWindowVm.FoldersNotFound");
                }
            }
            
            public static string UnknownError {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.LogViewerWindowVm.UnknownError");
                }
            }
            
            public static string ErrorWhileFindingLogs {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.LogViewerWindowVm.ErrorWhileFindingLogs");
                }
            }
            
            public static string LogsNotFound {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.LogViewerWindowVm.LogsNotFound");
                }
            }
            
            public static string ParsingCanceled {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.LogViewerWindowVm.ParsingCanceled");
                }
            }
            
            public static string ErrorWhileParsingLogs {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.LogViewerWindowVm.ErrorWhileParsingLogs");
                }
            }
            
            public static string Parsinglogs {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.LogViewerWindowVm.Parsinglogs");
                }
            }
        }
        
        public static class Exceptions {
            public static string GuidForParsingIsEmpty {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Exceptions.GuidForParsingIsEmpty");
                }
            }
            
            public static string CantParsingLog {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Exceptions.CantParsingLog");
                }
            }
            
            public static string ParsingUshortToGuidError {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Exceptions.ParsingUshortToGuidError");
                }
            }
            
            public static string TryParseDateTimeError {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Exceptions.TryParseDateTimeError");
                }
            }
            
            public static string UnknownPerformanceHeaders {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Exceptions.UnknownPerformanceHeaders");
                }
            }
            
            public static string UnknownPlotType {
                get {
                    return LocalizationManager.Instance.Translate("LogPackUtil.Exceptions.UnknownPlotType");
                }
            }
        }
    }
}
