/*
 * Describes the camera's built-in temperature receiving analyst for registration. Unlike the other
 * analyst descriptions, its id comes from CameraAnalystsConstants rather than AnalystGuids; the
 * name is a localization key and the description is empty.
 */
using System;
using Gardalor.CameraAnalytics;
using Gardalor.IpDevices.Registration;

public class TemperatureReceivingAnalystDescription : CameraBuiltInAnalystDescription
{
    public override string Description() => m_simpleName;
    public override Guid AnalystId() => m_guidType;
    public override string AnalystName() => m_typeName;

    private readonly string m_simpleName = string.Empty;

    private readonly Guid m_guidType = CameraAnalystsConstants.TemperatureReceivingAnalystGuid;
    private readonly string m_typeName = "Plugins.Cameras.Analysts.TemperatureReceivingAnalystName";
}
