/*
 * Registers the tampering plugin with the host. It exposes a fixed identity, a localized name and
 * a vendor string. On initialization it registers the analyst client type and then a real-time
 * visualizer tied to one identifier.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

[Guid(TamperingPlugin.PluginID)]
class TamperingPlugin : Gardalor.IPlugin
{
    public const String PluginID = "9F59DE23-32AB-4E39-A540-1B14D22CEA59";

    /// <summary>
    /// Уникальный идентификатор плагина.
    /// </summary>
    public Guid Id
    {
        // Parsed from PluginID on every read, so Id always matches the Guid attribute on the
        // class.
        get { return new Guid(PluginID); }
    }

    /// <summary>
    /// Наименование плагина.
    /// </summary>
    public string Name
    {
        get { return Localization.Strings.Plugins.Tampering.TamperingPluginName; }
    }

    /// <summary>
    /// Производитель плагина.
    /// </summary>
    public string Vendor
    {
        get { return "Example Systems Ltd."; }
    }

    /// <summary>
    /// Инициализация плагина согласно инсталляционному плану.
    /// </summary>
    public void Initialize(Gardalor.IPluginHost host)
    {
        host.RegisterAnalystClient(typeof(TamperingAnalystClient));

        // Equals the Guid attribute on TamperingAnalystClient, so the visualizer is tied to that
        // client; the two strings must stay identical.
        const String tampering = "37EA4B56-949B-4AB7-B8A7-80EB116BF56D";
        var zone = new List<Guid> { Guid.Parse(tampering) };

        host.RegisterRTVisualizer(typeof(TamperingVisualiser), zone);
    }
}
