/*
 * Plugin entry point: Initialize gives the shared LogManager the host's "FaceRecognition" logger
 * first, then registers FaceRecognitionAnalyst with the host.
 */
using Gardalor;
using System;
using System.Runtime.InteropServices;

[Guid("C3CB5C81-3E13-4D88-88FB-C19B6DEC265F")]
public class FaceRecognitionPlugin : IPlugin
{
    public Guid Id => new Guid("C3CB5C81-3E13-4D88-88FB-C19B6DEC265F");
    public string Name => "FaceRecognition.";
    public string Vendor => "Contoso";

    public void Initialize(IPluginHost host)
    {
        FaceRecognition.LogManager.LogMgr = host.GetLogManager().GetLogger("FaceRecognition");
        host.RegisterAnalyst(typeof(FaceRecognitionAnalyst));
    }
}
