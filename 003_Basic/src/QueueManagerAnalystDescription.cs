/*
 * Describes the camera's built-in queue manager analyst by returning a fixed id from AnalystGuids,
 * a localization key as its name and an empty string as additional info.
 */
using System;
using Gardalor.IpDevices.Registration;

public class QueueManagerAnalystDescription : CameraBuiltInAnalystDescription
{
    private readonly Guid analystId = AnalystGuids.QueueManagerAnalystGuid;
    private readonly string name = "Plugins.Cameras.Analysts.QueueManagerAnalystName";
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
