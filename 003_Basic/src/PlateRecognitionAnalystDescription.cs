/*
 * Describes the camera's built-in plate recognition analyst by returning the fixed id
 * AnalystGuids.AnalystId2, a localization key as its name and an empty string as additional info.
 */
using System;
using Gardalor.IpDevices.Registration;

public class PlateRecognitionAnalystDescription : CameraBuiltInAnalystDescription
{
    private readonly Guid analystId = AnalystGuids.AnalystId2;
    private readonly string name = "Plugins.Cameras.Analysts.PlateRecognitionAnalystName";
    private readonly string version = string.Empty;

    public override Guid AnalystId()
    {
        return analystId;
    }

    public override string AnalystName()
    {
        return name;
    }

    public override string AdditionalInfo()
    {
        return version;
    }
}
