/*
 * Reports one camera built-in analyst by returning a fixed analyst identifier, a localization key
 * used as its name and a description string, each read unchanged from a readonly field.
 */
using System;
using Gardalor.Events;
using Gardalor.IpDevices.Registration;

public class AreaMonitoringAnalystDescription : CameraBuiltInAnalystDescription
{
	private readonly Guid _analystGuid = AnalystGuids.AnalystId3;
	private readonly string _analystName = "Plugins.Cameras.Analysts.AreaMonitoringAnalystName";
    private readonly string _analystDescription = string.Empty;

	public override Guid GetAnalystId()
	{
		return _analystGuid;
	}

	public override string GetAnalystName()
	{
		return _analystName;
	}

	public override string GetAnalystDescription()
	{
		return _analystDescription;
	}
}
