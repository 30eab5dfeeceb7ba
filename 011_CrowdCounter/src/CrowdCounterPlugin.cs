/*
 * Registers the crowd-counting analyst, its real-time visualiser and five event types with the
 * host when the plugin loads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Video;
using Localization;
using Strings = Localization.Strings;
using CrowdCounter;
using CrowdCounter.Common;
using Gardalor.GUI;
using Gardalor.Analysis.Visual;



[Guid("0D4F85D2-1859-490C-9644-66BAFCCB814C")]
class CrowdCounterPlugin : IPlugin
{
    #region Инициализация плагина

    /// <summary>
    /// App info is stored first because area editors later read their icon resource from its
    /// application path. The visualiser is tied to the analyst through the GUID from that type's
    /// Guid attribute.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        AppInfoHolder.AppInfo = host.GetAppInfo();

        host.RegisterAnalyst(typeof(CrowdCounterAnalyst));
        host.RegisterRTVisualizer(typeof(CrowdCounterPluginVisualiser), new List<Guid>() { typeof(CrowdCounterAnalyst).GUID });
        host.RegisterExternalEvent(typeof(CrowdCountEvent));
        host.RegisterExternalEvent(typeof(CrowdCountCalmEvent));
        host.RegisterExternalEvent(typeof(CrowdCountNoticeEvent));
        host.RegisterExternalEvent(typeof(CrowdCountAlertEvent));
        host.RegisterExternalEvent(typeof(CrowdCountVisEvent));
    }

    public Guid Id => this.GetType().GUID;

    public string Name => Strings.Plugins.CrowdCounter.CrowdCounterPluginName;

    public string Vendor => "Macroscop";
    #endregion
}
