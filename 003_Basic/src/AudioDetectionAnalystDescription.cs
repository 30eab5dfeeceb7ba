/*
 * Supplies the identity of one camera built-in analyst through three overrides of
 * CameraBuiltInAnalystDescription, each returning a readonly field: an id from AnalystGuids, a
 * name localization key and an empty remarks string.
 */
using System;

using Gardalor.IpDevices.Registration;

public class AudioDetectionAnalystDescription : CameraBuiltInAnalystDescription
{
    public override Guid GetAnalystId()
    {
        return m_AudioDetectionAnalystCommonId;
    }

    public override string GetAnalystName()
    {
        return m_AnalystNameLocalizationId;
    }

    public override string GetRemarks()
    {
        return m_DescriptionLocalizationId;
    }

    private readonly Guid m_AudioDetectionAnalystCommonId = AnalystGuids.AnalystId4;
    private readonly string m_AnalystNameLocalizationId = "Plugins.Cameras.Analysts.AudioDetectionAnalystName";
    private readonly string m_DescriptionLocalizationId = string.Empty;
}
