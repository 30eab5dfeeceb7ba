/*
 * Supplies the host's face-analysis base class with FaceEngineFactory as its engine and "Path" as
 * the registry value name it asks for.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;

[Guid("a202c213-5e53-4ba0-93a3-a761274bcba8")]
[PluginGUILocalizedName("FaceRecognitionPlugin.ModuleName")]
[PluginHasSettings]
internal class FaceRecognitionAnalyst : FaceAnalyst
{
    protected override string GetRegistryValueName()
    {
        return "Path";
    }

    protected override IFaceRecognitionModule CreateSdkAnalyst()
    {
        return new FaceEngineFactory();
    }
}
