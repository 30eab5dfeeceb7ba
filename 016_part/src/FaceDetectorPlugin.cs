/*
 * Registers the face detector plugin with the host by setting up logging, then linking the
 * visualiser to the client's GUID, then registering the client type. The GUID in the list equals
 * the Guid attribute on FaceDetectorClient, which ties the visualiser to that client.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;
using FaceDetector.Common;
using Localization;

[Guid("2DECF290-4A2E-4BC3-83CA-BCF74691529C")]
internal sealed class FaceDetectorClientPlugin : IPlugin
{
    /// <summary>
    /// Returns the same value as this class's Guid attribute.
    /// </summary>
    public Guid Id => new Guid("2DECF290-4A2E-4BC3-83CA-BCF74691529C");

    public string Name => Localization.Strings.Configurator.ChannelTab.FaceDetector;
    public string Vendor => "Example Vendor Ltd";
    public void Initialize(IPluginHost host)
    {
        PluginLogging.Initialize(host);
        List<Guid> idList = new List<Guid>() { Guid.Parse("57EA4B56-559B-4AB7-B8A7-80EB116BF56D") };
        host.RegisterRTVisualizer(typeof(FaceDetectorVisualiser), idList); 
        host.RegisterAnalystClient(typeof(FaceDetectorClient));
    }
}
