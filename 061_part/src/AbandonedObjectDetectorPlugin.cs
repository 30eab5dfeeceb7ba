/*
 * Registers the analyst type with the plugin host on Initialize; Id repeats the GUID from the
 * class attribute, and Name adds a server suffix to the localized plugin name.
 */
using Gardalor;
using System;
using System.Runtime.InteropServices;

[Guid(@"FE9E559D-B9A8-496E-AA15-86715C864BA1")]
public class AbandonedObjectDetectorServerPlugin : IPlugin {
    public Guid Id {
        get {
            return new Guid(@"FE9E559D-B9A8-496E-AA15-86715C864BA1");
        }
    }
    public string Name {
        get {
            return Localization.Strings.Plugins.AbandonedObjectDetector.PluginName + @".Server";
        }
    }
    public string Vendor {
        get {
            return @"Macroscop SDK";
        }
    }
    public void Initialize(IPluginHost host) {
        host.RegisterAnalyst(typeof(AbandonedObjectDetectorAnalyst));
    }
}
