/*
 * Provides the user-facing text for the program's plugins as static read-only properties, grouped
 * into nested static classes by plugin or area. Each getter passes a fixed dotted key to
 * LocalizationManager.Instance.Translate and returns the result. Nothing is stored in a field, so
 * every read does a fresh lookup. Each key is written by hand as "Plugins", then the names of the
 * enclosing nested classes, then the property name, joined by dots. The compiler does not check
 * that pattern, so renaming or moving a member leaves its key as it was until the literal is
 * edited too. The only order the code needs is that LocalizationManager.Instance can be used by
 * the time a property is first read.
 */
namespace Localization.Strings {
    public static partial class Plugins {
        
        /// <summary>
        /// Members placed directly in Plugins, outside any nested class, get a key of just
        /// "Plugins." plus the member name. This property and NeuroLibFull are looked up under
        /// separate keys, so changing one translation never affects the other.
        /// </summary>
        public static string NeuroLibShort {
            get {
                return LocalizationManager.Instance.Translate("Plugins.NeuroLibShort");
            }
        }
        
        /// <summary>
        /// The full form is its own entry and is not built from the short one, so the two texts can
        /// differ freely in each translation.
        /// </summary>
        public static string NeuroLibFull {
            get {
                return LocalizationManager.Instance.Translate("Plugins.NeuroLibFull");
            }
        }
        
        /// <summary>
        /// The lookup runs each time the property is read, because no static field holds the
        /// result. Code that builds an error message therefore gets the text in effect at that
        /// moment, not the text from when the class was first used.
        /// </summary>
        public static string ServerConnectionError {
            get {
                return LocalizationManager.Instance.Translate("Plugins.ServerConnectionError");
            }
        }
        
        /// <summary>
        /// The key has no plugin segment, so one entry serves this message. If the property is
        /// moved into a nested class, that class's name must also be added to the literal, or the
        /// getter keeps reading the old entry.
        /// </summary>
        public static string NeuralNetworkError {
            get {
                return LocalizationManager.Instance.Translate("Plugins.NeuralNetworkError");
            }
        }
        
        /// <summary>
        /// Every key in this class begins with "Plugins.AbandonedObjectDetector.". That prefix
        /// keeps its entries apart from those of AbandonedObject below, even though the two classes
        /// share member names such as PluginName and AbandonedObjectEventName.
        /// </summary>
        public static class AbandonedObjectDetector {
            
            /// <summary>
            /// Three nested classes here define a PluginName property, and only the class segment
            /// of the key tells them apart. A getter copied into another class needs that segment
            /// changed as well, or it keeps returning this plugin's name.
            /// </summary>
            public static string PluginName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.PluginName");
                }
            }
            
            /// <summary>
            /// Pairs with AbandonedObjectEventComment under a Name/Comment naming pattern. Each
            /// half is a separate key, so a new event of this kind needs two entries, one for each
            /// property.
            /// </summary>
            public static string AbandonedObjectEventName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.AbandonedObjectEventName");
                }
            }
            
            /// <summary>
            /// Read on its own, apart from the event name, so the name and its description can be
            /// changed independently.
            /// </summary>
            public static string AbandonedObjectEventComment {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.AbandonedObjectEventComment");
                }
            }
            
            /// <summary>
            /// The key copies the member's spelling letter for letter. Renaming the property alone
            /// leaves the lookup on the old key. Changing the literal alone points the getter at a
            /// key that the translation data must then also carry.
            /// </summary>
            public static string SettigsWindowName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.SettigsWindowName");
                }
            }
            
            /// <summary>
            /// Heads a group of six keys that share the BoundarySizesSet prefix: a name, a comment
            /// and four width and height bounds. The prefix is only a convention inside the
            /// literals; the code does not group them, and each is fetched on its own.
            /// </summary>
            public static string BoundarySizesSetName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.BoundarySizesSetName");
                }
            }
            
            public static string BoundarySizesSetComment {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.BoundarySizesSetComment");
                }
            }
            
            /// <summary>
            /// The four bound labels that start here are independent lookups. No rule links them,
            /// such as a minimum coming before a maximum, because each getter only returns text.
            /// </summary>
            public static string BoundarySizesSetMinWidthName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.BoundarySizesSetMinWidthName");
                }
            }
            
            public static string BoundarySizesSetMinHeightName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.BoundarySizesSetMinHeightName");
                }
            }
            
            public static string BoundarySizesSetMaxWidthName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.BoundarySizesSetMaxWidthName");
                }
            }
            
            public static string BoundarySizesSetMaxHeightName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.BoundarySizesSetMaxHeightName");
                }
            }
            
            /// <summary>
            /// Does not follow the BoundarySizesSet prefix, and this class has no matching Comment
            /// property for it, unlike the boundary group above.
            /// </summary>
            public static string AbandonedTimeSetName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.AbandonedTimeSetName");
                }
            }
            
            /// <summary>
            /// The alert and warning variants each have their own event-name key. Only the alert
            /// variant also has an event-comment key, AbandonedObjectAlertEventComment, declared
            /// further down; this class has no warning counterpart to it.
            /// </summary>
            public static string AbandonedObjectAlertEventName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.AbandonedObjectAlertEventName");
                }
            }
            
            public static string AbandonedObjectWarningEventName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.AbandonedObjectWarningEventName");
                }
            }
            
            /// <summary>
            /// A second window-title key beside SettigsWindowName. The two are separate entries, so
            /// they can hold different texts.
            /// </summary>
            public static string SettingsFullWindowName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.SettingsFullWindowName");
                }
            }
            
            /// <summary>
            /// TextAlert and TextWarning are keys separate from the alert and warning event names
            /// above. The text shown for a level and the name of its event can therefore differ.
            /// </summary>
            public static string TextAlert {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.TextAlert");
                }
            }
            
            public static string TextWarning {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.TextWarning");
                }
            }
            
            /// <summary>
            /// The key ends in "String" only because it repeats the member name. Nothing in the
            /// code ties this entry to the event-name properties.
            /// </summary>
            public static string AbandonedObjectString {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.AbandonedObjectString");
                }
            }
            
            /// <summary>
            /// CrowdCounter has DefaultZoneName, with the words in the other order. Each key
            /// follows its own member name, so a search for one spelling will not find the other.
            /// </summary>
            public static string ZoneDefaultName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.ZoneDefaultName");
                }
            }
            
            /// <summary>
            /// Declared apart from AbandonedObjectAlertEventName. Member order inside the class has
            /// no effect, since every lookup uses its own literal key.
            /// </summary>
            public static string AbandonedObjectAlertEventComment {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.AbandonedObjectAlertEventComment");
                }
            }
            
            /// <summary>
            /// The two scene-type labels are plain strings, and no enum or index ties them together
            /// in this class. The reader of the property chooses which one to show.
            /// </summary>
            public static string OutdoorSceneType {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.OutdoorSceneType");
                }
            }
            
            public static string IndoorSceneType {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.IndoorSceneType");
                }
            }
            
            /// <summary>
            /// Compare ShowAbandonedObjects in AbandonedObject. The names differ, so the keys
            /// differ, and the two entries are translated separately even if they hold the same
            /// text.
            /// </summary>
            public static string ShowAbanObjects {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObjectDetector.ShowAbanObjects");
                }
            }
        }
        
        /// <summary>
        /// This class's key prefix differs from AbandonedObjectDetector's only by the trailing
        /// "Detector". Every getter here must use "Plugins.AbandonedObject." exactly, or it reads
        /// the other class's entry.
        /// </summary>
        public static class AbandonedObject {
            
            public static string PluginName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.PluginName");
                }
            }
            
            public static string ShowAbandonedObjects {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.ShowAbandonedObjects");
                }
            }
            
            public static string SettingsWindowTitle {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.SettingsWindowTitle");
                }
            }
            
            /// <summary>
            /// Heads a five-step label series from SensitivityMin to SensitivityMax. The Min, Low,
            /// Medium, High, Max order exists only in the member names and their declaration order;
            /// nothing here maps a numeric level to a label. CrowdCounter also has a Sensitivity
            /// property, under its own key.
            /// </summary>
            public static string Sensitivity {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.Sensitivity");
                }
            }
            
            public static string SensitivityMin {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.SensitivityMin");
                }
            }
            
            public static string SensitivityLow {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.SensitivityLow");
                }
            }
            
            public static string SensitivityMedium {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.SensitivityMedium");
                }
            }
            
            public static string SensitivityHigh {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.SensitivityHigh");
                }
            }
            
            public static string SensitivityMax {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.SensitivityMax");
                }
            }
            
            public static string Time {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.Time");
                }
            }
            
            /// <summary>
            /// This class has single minimum and maximum size labels, while AbandonedObjectDetector
            /// has separate width and height keys. The two sets are unrelated lookups.
            /// </summary>
            public static string MinObjectSize {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.MinObjectSize");
                }
            }
            
            public static string MaxObjectSize {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.MaxObjectSize");
                }
            }
            
            /// <summary>
            /// Has the same member name as AbandonedObjectDetector.AbandonedObjectEventName but a
            /// different key, so the two can carry different event names. A reference must name the
            /// right nested class to get the intended text.
            /// </summary>
            public static string AbandonedObjectEventName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.AbandonedObjectEventName");
                }
            }
            
            public static string DetectionZoneEditing {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.DetectionZoneEditing");
                }
            }
            
            /// <summary>
            /// Starts a series of seven detection-time labels. Their member names, and so their
            /// keys, share the spelling "DetectionTme"; an entry stored under any other spelling
            /// would not be reached by these getters. Each label is static text only, and no
            /// duration value is stored or returned here.
            /// </summary>
            public static string DetectionTme30sec {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.DetectionTme30sec");
                }
            }
            
            public static string DetectionTme1min {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.DetectionTme1min");
                }
            }
            
            public static string DetectionTme1halfmin {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.DetectionTme1halfmin");
                }
            }
            
            public static string DetectionTme2min {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.DetectionTme2min");
                }
            }
            
            public static string DetectionTme3min {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.DetectionTme3min");
                }
            }
            
            public static string DetectionTme5min {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.DetectionTme5min");
                }
            }
            
            /// <summary>
            /// The last of the detection-time labels. Adding a step needs a new property and a
            /// matching key, and nothing here enforces the order of the series.
            /// </summary>
            public static string DetectionTme10min {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.DetectionTme10min");
                }
            }
            
            /// <summary>
            /// This class has three window titles, SettingsWindowTitle, SizeWindowTitle and
            /// ZoneWindowTitle. Each is a separate key, so each window's caption is translated on
            /// its own.
            /// </summary>
            public static string SizeWindowTitle {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.SizeWindowTitle");
                }
            }
            
            public static string ZoneWindowTitle {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.ZoneWindowTitle");
                }
            }
            
            public static string ZoneSettings {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.ZoneSettings");
                }
            }
            
            public static string AppTime {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.AppTime");
                }
            }
            
            /// <summary>
            /// With a one-word name, the class segment of the key is what sets this entry apart, so
            /// the property must be read through AbandonedObject to return the intended text.
            /// </summary>
            public static string Set {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.Set");
                }
            }
            
            public static string AbandonedObjectVis {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AbandonedObject.AbandonedObjectVis");
                }
            }
        }
        
        /// <summary>
        /// Keys here start with "Plugins.ActivityMonitoring.". The class holds zone labels, event
        /// comments and report strings, plus a nested GUI.Report class whose key adds two more
        /// segments.
        /// </summary>
        public static class ActivityMonitoring {
            
            public static string PluginName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.PluginName");
                }
            }
            
            /// <summary>
            /// The inactive, active and low-active zone labels are separate keys. Only the active
            /// and inactive states also have event-comment keys, ActiveZoneEventComment and
            /// InactiveZoneEventComment.
            /// </summary>
            public static string InactiveZoneName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.InactiveZoneName");
                }
            }
            
            public static string ActiveZoneName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.ActiveZoneName");
                }
            }
            
            public static string LowActiveZoneName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.LowActiveZoneName");
                }
            }
            
            public static string ReportWindowName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.ReportWindowName");
                }
            }
            
            public static string ExportReport {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.ExportReport");
                }
            }
            
            public static string ActiveZoneEventComment {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.ActiveZoneEventComment");
                }
            }
            
            public static string InactiveZoneEventComment {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.InactiveZoneEventComment");
                }
            }
            
            /// <summary>
            /// Begins the group of keys that share the XLSRep prefix: head, worksheet title,
            /// activity start and end, total, activity time and inactivity. Each is a separate text
            /// lookup, and how they are arranged in any output is not set here.
            /// </summary>
            public static string XLSRepHead {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.XLSRepHead");
                }
            }
            
            public static string XLSRepWSTitle {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.XLSRepWSTitle");
                }
            }
            
            public static string XLSRepActStart {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.XLSRepActStart");
                }
            }
            
            public static string XLSRepActEnd {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.XLSRepActEnd");
                }
            }
            
            public static string XLSRepTotal {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.XLSRepTotal");
                }
            }
            
            public static string XLSRepActTime {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.XLSRepActTime");
                }
            }
            
            public static string ShowActiveZones {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.ShowActiveZones");
                }
            }
            
            /// <summary>
            /// Shares the XLSRep prefix with the group above even though ShowActiveZones is
            /// declared between them. Declaration order has no bearing on lookup.
            /// </summary>
            public static string XLSRepInactivity {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.XLSRepInactivity");
                }
            }
            
            /// <summary>
            /// Starts a second set of report-style labels without the XLSRep prefix: camera, zone,
            /// inactivity start and end, and activity and inactivity lengths. Both sets are
            /// independent keys, so editing a translation in one does not change the other.
            /// </summary>
            public static string CameraName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.CameraName");
                }
            }
            
            public static string ZoneName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.ZoneName");
                }
            }
            
            public static string InactivityStart {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.InactivityStart");
                }
            }
            
            public static string InactivityEnd {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.InactivityEnd");
                }
            }
            
            public static string ActivityLen {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.ActivityLen");
                }
            }
            
            public static string InactivityLen {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.InactivityLen");
                }
            }
            
            public static string OnIntervals {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.OnIntervals");
                }
            }
            
            /// <summary>
            /// This nesting exists to give the key its "GUI.Report" segments. The class path and
            /// the literal path are kept in step by hand, so moving ShortName elsewhere would leave
            /// its key unchanged.
            /// </summary>
            public static class GUI {
                
                public static class Report {
                    
                    /// <summary>
                    /// CrowdCounter has a nested class of the same shape with its own ShortName.
                    /// The plugin segment of the key is the only thing that separates the two
                    /// entries, so it must match the enclosing plugin class.
                    /// </summary>
                    public static string ShortName {
                        get {
                            return LocalizationManager.Instance.Translate("Plugins.ActivityMonitoring.GUI.Report.ShortName");
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Keys here start with "Plugins.AutoZoom.". Unlike the first three plugin classes, this
        /// one names its plugin-name property AutoZoomPluginName instead of PluginName, and the key
        /// follows that name.
        /// </summary>
        public static class AutoZoom {
            
            public static string MergeAllObjects {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AutoZoom.MergeAllObjects");
                }
            }
            
            /// <summary>
            /// Only the label text lives here; the coefficient's value and limits are not part of
            /// this class.
            /// </summary>
            public static string ZoomCoefficient {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AutoZoom.ZoomCoefficient");
                }
            }
            
            public static string SwitchAutoZoomOn {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AutoZoom.SwitchAutoZoomOn");
                }
            }
            
            public static string AutoZoomPluginName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.AutoZoom.AutoZoomPluginName");
                }
            }
        }
        
        /// <summary>
        /// Holds view labels such as Overview and Panorama directly, with three-segment keys. A
        /// nested NetworkPorts class holds port labels and their descriptions, with four-segment
        /// keys.
        /// </summary>
        public static class Cameras {
            
            /// <summary>
            /// The first of ten view labels, each its own key. Nothing here links them to a mode
            /// number or image count, even where the name mentions one, as in QuadView or
            /// DoublePanorama.
            /// </summary>
            public static string Overview {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.Cameras.Overview");
                }
            }
            
            public static string Panorama {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.Cameras.Panorama");
                }
            }
            
            public static string DoublePanorama {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.Cameras.DoublePanorama");
                }
            }
            
            public static string QuadView {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.Cameras.QuadView");
                }
            }
            
            public static string QuadCeiling {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.Cameras.QuadCeiling");
                }
            }
            
            public static string SingleCeiling {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.Cameras.SingleCeiling");
                }
            }
            
            public static string QuadWall {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.Cameras.QuadWall");
                }
            }
            
            public static string SingleWall {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.Cameras.SingleWall");
                }
            }
            
            public static string TriplePanoramaAndOverview {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.Cameras.TriplePanoramaAndOverview");
                }
            }
            
            public static string QuadPanorama {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.Cameras.QuadPanorama");
                }
            }
            
            /// <summary>
            /// Most ports come as a pair: a label member ending in PortName and a description
            /// member ending in PortComment, each read on its own. OnvifPort, MainRtspPort and
            /// AlternativeRtspPort drop the "Name" suffix, and a few pairs vary the description
            /// side. Because each key repeats its member name exactly, a lookup built by adding a
            /// suffix to a base name would miss these.
            /// </summary>
            public static class NetworkPorts {
                
                /// <summary>
                /// Its name lacks the "Name" suffix that most label members below use, while its
                /// partner OnvifPortComment keeps "Comment". Both keys copy those spellings
                /// exactly.
                /// </summary>
                public static string OnvifPort {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.OnvifPort");
                    }
                }
                
                public static string OnvifPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.OnvifPortComment");
                    }
                }
                
                /// <summary>
                /// The generic RTSP pair. Per-stream RTSP pairs further down each have their own
                /// keys, so changing this text does not change theirs.
                /// </summary>
                public static string RtspPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.RtspPortName");
                    }
                }
                
                public static string RtspPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.RtspPortComment");
                    }
                }
                
                public static string PtzPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.PtzPortName");
                    }
                }
                
                public static string PtzPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.PtzPortComment");
                    }
                }
                
                /// <summary>
                /// Its partner on the next property has no "Comment" suffix and is named only for
                /// detection. The description is therefore fetched under a key ending "Detection",
                /// not "DetectionPortComment".
                /// </summary>
                public static string Caldabex6xxxDetectionPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.Caldabex6xxxDetectionPortName");
                    }
                }
                
                public static string Caldabex6xxxDetection {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.Caldabex6xxxDetection");
                    }
                }
                
                /// <summary>
                /// This pair and the next share the start of their names, one for data and one for
                /// authentication. Each of the four strings is a separate key.
                /// </summary>
                public static string WapaDataPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.WapaDataPortName");
                    }
                }
                
                public static string WapaDataPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.WapaDataPortComment");
                    }
                }
                
                public static string WapaAuthPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.WapaAuthPortName");
                    }
                }
                
                public static string WapaAuthPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.WapaAuthPortComment");
                    }
                }
                
                /// <summary>
                /// The control and stream ports for this prefix form two pairs, four keys in all,
                /// in the same way as the data and authentication pairs above.
                /// </summary>
                public static string ActiCamControlPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.ActiCamControlPortName");
                    }
                }
                
                public static string ActiCamControlPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.ActiCamControlPortComment");
                    }
                }
                
                public static string ActiCamStreamPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.ActiCamStreamPortName");
                    }
                }
                
                public static string ActiCamStreamPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.ActiCamStreamPortComment");
                    }
                }
                
                /// <summary>
                /// One of the longest keys in the class. The literal reproduces the member name
                /// exactly, capitalisation included, and should be edited together with it.
                /// </summary>
                public static string TrueIpDoorPhoneLocalUdpControlPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.TrueIpDoorPhoneLocalUdpControlPortName");
                    }
                }
                
                public static string TrueIpDoorPhoneLocalUdpControlPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.TrueIpDoorPhoneLocalUdpControlPortComment");
                    }
                }
                
                /// <summary>
                /// Unlike its neighbours, this name uses underscores, and the key keeps them. A key
                /// written in the camel-case style of the other members would be a different
                /// string.
                /// </summary>
                public static string LTV_ICDMx_Exxx_DataPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.LTV_ICDMx_Exxx_DataPortName");
                    }
                }
                
                public static string LTV_ICDMx_Exxx_DataPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.LTV_ICDMx_Exxx_DataPortComment");
                    }
                }
                
                /// <summary>
                /// A generic detection pair with no prefix on its name. Its keys are distinct from
                /// the prefixed detection entries elsewhere in this class, such as
                /// BSPDetectionPortName.
                /// </summary>
                public static string DetectionPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.DetectionPortName");
                    }
                }
                
                public static string DetectionPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.DetectionPortComment");
                    }
                }
                
                /// <summary>
                /// Like the Caldabex6xxx pair, the second member of this pair has no "Comment" suffix.
                /// The key still equals the member name.
                /// </summary>
                public static string TorvizoVSeriesVideoPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.TorvizoVSeriesVideoPortName");
                    }
                }
                
                public static string TorvizoVSeriesVideo {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.TorvizoVSeriesVideo");
                    }
                }
                
                public static string BewardBSeriesDataPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.BewardBSeriesDataPortName");
                    }
                }
                
                public static string BewardBSeriesDataPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.BewardBSeriesDataPortComment");
                    }
                }
                
                public static string EcholotAudioPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.EcholotAudioPortName");
                    }
                }
                
                public static string EcholotAudioPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.EcholotAudioPortComment");
                    }
                }
                
                public static string MelnonexTcpPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.MelnonexTcpPortName");
                    }
                }
                
                public static string MelnonexTcpPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.MelnonexTcpPortComment");
                    }
                }
                
                public static string J2000ControlPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.J2000ControlPortName");
                    }
                }
                
                public static string J2000ControlPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.J2000ControlPortComment");
                    }
                }
                
                public static string OmnyControlPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.OmnyControlPortName");
                    }
                }
                
                public static string OmnyControlPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.OmnyControlPortComment");
                    }
                }
                
                /// <summary>
                /// Like the ONVIF, RTSP and PTZ pairs, the FTP and HTTP pairs carry only a protocol
                /// in their names. The class stores no port numbers, only the texts that describe
                /// them.
                /// </summary>
                public static string FtpPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.FtpPortName");
                    }
                }
                
                public static string FtpPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.FtpPortComment");
                    }
                }
                
                public static string VisionhitechEventPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.VisionhitechEventPortName");
                    }
                }
                
                public static string VisionhitechEventPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.VisionhitechEventPortComment");
                    }
                }
                
                public static string BSPDetectionPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.BSPDetectionPortName");
                    }
                }
                
                public static string BSPDetectionPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.BSPDetectionPortComment");
                    }
                }
                
                /// <summary>
                /// Starts five pairs that share one name prefix: H.264 main and alternative, MPEG-4
                /// main and alternative, and one MJPEG pair. That makes ten keys, each looked up on
                /// its own.
                /// </summary>
                public static string SimpleIPH264MainRtspPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.SimpleIPH264MainRtspPortName");
                    }
                }
                
                public static string SimpleIPH264MainRtspPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.SimpleIPH264MainRtspPortComment");
                    }
                }
                
                public static string SimpleIPH264AlternativeRtspPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.SimpleIPH264AlternativeRtspPortName");
                    }
                }
                
                public static string SimpleIPH264AlternativeRtspPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.SimpleIPH264AlternativeRtspPortComment");
                    }
                }
                
                public static string SimpleIPMPEG4MainRtspPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.SimpleIPMPEG4MainRtspPortName");
                    }
                }
                
                public static string SimpleIPMPEG4MainRtspPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.SimpleIPMPEG4MainRtspPortComment");
                    }
                }
                
                public static string SimpleIPMPEG4AlternativeRtspPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.SimpleIPMPEG4AlternativeRtspPortName");
                    }
                }
                
                public static string SimpleIPMPEG4AlternativeRtspPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.SimpleIPMPEG4AlternativeRtspPortComment");
                    }
                }
                
                /// <summary>
                /// This pair has no Main or Alternative part in its name, unlike the four pairs
                /// above, so only one MJPEG stream label exists here.
                /// </summary>
                public static string SimpleIPMJPEGRtspPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.SimpleIPMJPEGRtspPortName");
                    }
                }
                
                public static string SimpleIPMJPEGRtspPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.SimpleIPMJPEGRtspPortComment");
                    }
                }
                
                /// <summary>
                /// Starts with the same letters as the underscore-named data port above but is
                /// written in camel case, so the two keys have different prefixes.
                /// </summary>
                public static string LtvNvrDataPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.LtvNvrDataPortName");
                    }
                }
                
                public static string LtvNvrDataPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.LtvNvrDataPortComment");
                    }
                }
                
                public static string HttpPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.HttpPortName");
                    }
                }
                
                public static string HttpPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.HttpPortComment");
                    }
                }
                
                public static string SoundTransmitPortName {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.SoundTransmitPortName");
                    }
                }
                
                public static string SoundTransmitPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.SoundTransmitPortComment");
                    }
                }
                
                /// <summary>
                /// This pair's names are not parallel. The label is MainRtspPort, with no "Name"
                /// suffix, while the description is RtspMainPortComment, with the words in the
                /// other order. The keys follow each member, so the description's key cannot be
                /// found by swapping a suffix on the label's key. AlternativeRtspPort and
                /// RtspAlternativePortComment follow the same pattern.
                /// </summary>
                public static string MainRtspPort {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.MainRtspPort");
                    }
                }
                
                public static string RtspMainPortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.RtspMainPortComment");
                    }
                }
                
                public static string AlternativeRtspPort {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.AlternativeRtspPort");
                    }
                }
                
                public static string RtspAlternativePortComment {
                    get {
                        return LocalizationManager.Instance.Translate("Plugins.Cameras.NetworkPorts.RtspAlternativePortComment");
                    }
                }
            }
        }
        
        /// <summary>
        /// Keys here start with "Plugins.CrowdCounter.". The class mixes plugin and event names,
        /// message texts and configuration labels, plus a nested GUI.Report class like the one in
        /// ActivityMonitoring.
        /// </summary>
        public static class CrowdCounter {
            
            public static string CrowdCounterPluginName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.CrowdCounterPluginName");
                }
            }
            
            /// <summary>
            /// Three states, alert, notice and calm, each have an event-name key and a message key
            /// (AlertMessage, NoticeMessage, CalmMessage), declared in mixed order. A fourth event
            /// name, CrowdCountEventName, carries no state in its name.
            /// </summary>
            public static string CrowdCountAlertEventName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.CrowdCountAlertEventName");
                }
            }
            
            public static string AlertMessage {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.AlertMessage");
                }
            }
            
            /// <summary>
            /// StandingMode and DelayTime lack the Conf prefix that other configuration labels
            /// below carry, such as ConfQueueMode. Each key keeps whichever form its member has.
            /// </summary>
            public static string StandingMode {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.StandingMode");
                }
            }
            
            public static string DelayTime {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.DelayTime");
                }
            }
            
            /// <summary>
            /// Has the same member name as AbandonedObject.Sensitivity but reads under the
            /// CrowdCounter key, so the two labels are translated separately. This class also
            /// declares a second sensitivity label, ConfQueueSensitivity.
            /// </summary>
            public static string Sensitivity {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.Sensitivity");
                }
            }
            
            /// <summary>
            /// ConfStopFrame and ConfPlayFrame are declared on either side of RepMakeReport, which
            /// has no effect on lookup. RepMakeReport is the only Rep-prefixed key in this class.
            /// </summary>
            public static string ConfStopFrame {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.ConfStopFrame");
                }
            }
            
            public static string RepMakeReport {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.RepMakeReport");
                }
            }
            
            public static string ConfPlayFrame {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.ConfPlayFrame");
                }
            }
            
            public static string NoticeMessage {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.NoticeMessage");
                }
            }
            
            public static string CrowdCountNoticeEventName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.CrowdCountNoticeEventName");
                }
            }
            
            public static string CrowdCountCalmEventName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.CrowdCountCalmEventName");
                }
            }
            
            public static string CrowdCountEventName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.CrowdCountEventName");
                }
            }
            
            public static string CalmMessage {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.CalmMessage");
                }
            }
            
            /// <summary>
            /// ZoneNameParamName and ZoneCntParamName supply only a parameter's display name. These
            /// getters take no arguments, so any value shown next to that name has to be combined
            /// by the caller.
            /// </summary>
            public static string ZoneNameParamName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.ZoneNameParamName");
                }
            }
            
            public static string ZoneCntParamName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.ZoneCntParamName");
                }
            }
            
            public static string DefaultZoneName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.DefaultZoneName");
                }
            }
            
            /// <summary>
            /// Mode, time and sensitivity for the queue form a Conf-prefixed group of separate
            /// keys.
            /// </summary>
            public static string ConfQueueMode {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.ConfQueueMode");
                }
            }
            
            public static string ConfQueueTime {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.ConfQueueTime");
                }
            }
            
            public static string ConfQueueSensitivity {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.ConfQueueSensitivity");
                }
            }
            
            /// <summary>
            /// The Simple and Advanced algorithm choices are plain labels. Which one is active is
            /// not recorded here, so a selector must pick the property to display.
            /// </summary>
            public static string StandAlgorithmSimple {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.StandAlgorithmSimple");
                }
            }
            
            public static string StandAlgorithmAdvanced {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.StandAlgorithmAdvanced");
                }
            }
            
            public static string SettingsEditorTitle {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.SettingsEditorTitle");
                }
            }
            
            /// <summary>
            /// Here the comment key adds "Comment" to the end of the full event-name member.
            /// AbandonedObjectDetector instead replaces "Name" with "Comment". Both styles are
            /// literal keys, and neither is derived at run time.
            /// </summary>
            public static string CrowdCountAlertEventNameComment {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.CrowdCountAlertEventNameComment");
                }
            }
            
            public static string ShowZonesMenuItem {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.ShowZonesMenuItem");
                }
            }
            
            /// <summary>
            /// The next member, ConfAlgParamsToolTip1, has a numeral in its name and key. The
            /// number is only part of the key text, and this class has no other ToolTip key.
            /// </summary>
            public static string ConfAlgParams {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.ConfAlgParams");
                }
            }
            
            public static string ConfAlgParamsToolTip1 {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.ConfAlgParamsToolTip1");
                }
            }
            
            public static string DetectionZones {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.DetectionZones");
                }
            }
            
            /// <summary>
            /// Mirrors ActivityMonitoring.GUI.Report; the key repeats the nesting, with the
            /// CrowdCounter segment in front.
            /// </summary>
            public static class GUI {
                
                public static class Report {
                    
                    public static string ShortName {
                        get {
                            return LocalizationManager.Instance.Translate("Plugins.CrowdCounter.GUI.Report.ShortName");
                        }
                    }
                }
            }
        }
        
        public static partial class FishEye {
            
            /// <summary>
            /// Like AutoZoomPluginName and CrowdCounterPluginName, this plugin-name property
            /// repeats its class name. The key therefore contains FishEye twice, once as the class
            /// segment and once inside the member name.
            /// </summary>
            public static string FishEyePluginName {
                get {
                    return LocalizationManager.Instance.Translate("Plugins.FishEye.FishEyePluginName");
                }
            }
        }
    }
}
