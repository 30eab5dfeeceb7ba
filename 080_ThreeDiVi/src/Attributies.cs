/*
 * Registers the 3DiVi face-recognition plugin with a host. Initialize points the shared LogManager
 * at the host's "FaceRecognition" logger and registers the analyst type. The analyst supplies the
 * registry value name "3DiViPath" and creates a FaceRecognitionEngine as its SDK module.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using FaceRecognition;

[Guid("B2B80833-C40C-4852-BDE0-71FB5C4E38DB")]
public class ThreeDiViPluginEntry : IPlugin
{
    #region IPlugin Members

    public Guid Id
    {
        // Returns the same GUID as the class's Guid attribute, so the two must be changed
        // together.
        get { return new Guid("B2B80833-C40C-4852-BDE0-71FB5C4E38DB"); }
    }

    public string Name
    {
        get { return "FaceRecognition 3DiVi Server"; }
    }

    public string Vendor
    {
        get { return "Brirarel"; }
    }

    public void Initialize(IPluginHost host)
    {
        LogManager.LogMgr = host.GetLogManager().GetLogger("FaceRecognition");
        host.RegisterAnalyst(typeof(ThreeDiViFaceRecognitionAnalyst));
    }


    #endregion
}


[Guid("90CCBB3C-1394-4C55-AF89-C160679F05D0")]
[PluginHasSettings]
[PluginGUILocalizedName("FaceRecognitionPlugin.ModuleName")]
class ThreeDiViFaceRecognitionAnalyst : FaceAnalyst
{
    protected override string GetRegistryValueName()
    {
        return "3DiViPath";
    }

    protected override IFaceRecognitionModule CreateSdkAnalyst()
    {
        return new FaceRecognitionEngine();
    }
}
