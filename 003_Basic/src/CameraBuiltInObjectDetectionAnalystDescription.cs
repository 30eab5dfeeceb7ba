/*
 * Describes the camera's built-in object detection analyst to the registration layer by returning
 * a fixed id from AnalystGuids, a localization key as its name and an empty string as additional
 * info.
 */
using System;
using Gardalor.IpDevices.Registration;

public class CameraBuiltInObjectDetectionAnalystDescription : CameraBuiltInAnalystDescription
{
    private readonly Guid analystId = AnalystGuids.ObjectDetectionAnalystGuid;
    private readonly string name = "Plugins.Cameras.Analysts.ObjectDetectionAnalystName";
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
