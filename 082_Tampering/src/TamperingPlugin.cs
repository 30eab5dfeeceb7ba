/*
 * Registers the tampering plugin with the host under a fixed Id. It registers the analyser, a
 * real-time visualiser bound to that analyser's GUID, an external alert event type and an analyst
 * client, all inside Initialize.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.GUI;
using Tampering.Common;
using Localization;
using Strings = Localization.Strings;

/// <summary>
/// Plugin Id: {9F59DE23-32AB-4E39-A540-1B14D22CEA59}
/// </summary>
[System.Runtime.InteropServices.Guid("9F59DE23-32AB-4E39-A540-1B14D22CEA59")] // Id of plugin 
public class TamperingPlugin : IPlugin
{
    #region Implementation of IPlugin

    /// <summary>
    /// Matches the Guid attribute on the class, so the two strings must change together.
    /// </summary>
    public Guid Id => new Guid("9F59DE23-32AB-4E39-A540-1B14D22CEA59");

    public string Name => Strings.Plugins.Tampering.TamperingPluginName;

    public string Vendor => "Macroscop";

    public void Initialize(IPluginHost host)
    {
        host.RegisterAnalyst(typeof (TamperingAnalyser));

        List<Guid> rtvisualizer = new List<Guid>();
        // The visualiser is bound to analysers by type GUID, and this list holds the tampering
        // analyser's GUID.
        rtvisualizer.Add(typeof (TamperingAnalyser).GUID);
        host.RegisterRTVisualizer(typeof(TamperingVisualiser), rtvisualizer);

        host.RegisterExternalEvent(typeof(TamperingAlertEvent));
        host.RegisterAnalystClient(typeof(TamperingAnalystClient));
    }

    #endregion
}
