/*
 * Describes the built-in tracking metadata analyst, returning
 * AnalystGuids.TrackingMetadataAnalystId, a localization key as its name and an empty description,
 * in the same pattern as the other analyst descriptions.
 */
using System;
using Gardalor.IpDevices.Registration;

public class TrackingMetadataAnalystDescription : CameraBuiltInAnalystDescription
{
    public override Guid AnalystId() => m_guidType;
    public override string AnalystName() => m_typeName;
    public override string Description() => m_simpleName;

    private readonly Guid m_guidType = AnalystGuids.TrackingMetadataAnalystId;
    private readonly string m_typeName = "Plugins.Cameras.Analysts.TrackingMetadataAnalystName";

    private readonly string m_simpleName = string.Empty;
}
