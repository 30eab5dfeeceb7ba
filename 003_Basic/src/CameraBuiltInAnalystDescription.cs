using System;

using Gardalor.CameraAnalytics;
using Gardalor.IpDevices.Registration;

/// <summary>Описывает встроенную камерную аналитику мониторинга области.</summary>
public class AreaMonitoringAnalystDescription : CameraBuiltInAnalystDescription
{
    /// <summary>Идентификатор аналитики. Константа.</summary>
    public override Guid GetAnalystId() => m_analystGuid;

    /// <summary>Ключ локализации имени аналитики.</summary>
    public override string GetNameKey() => m_analystDisplayName;

    /// <summary>Ключ локализации описания аналитики.</summary>
    public override string GetDescriptionKey() => m_analystDescription;

    /// <summary>
    /// Read by GetAnalystId; must stay equal to the shared constant so the analytics is recognized.
    /// </summary>
    private readonly Guid m_analystGuid = AnalystGuids.AnalystId3;

    /// <summary>
    /// Localization key, not display text; it has to match an entry in the localization resources.
    /// </summary>
    private readonly string m_analystDisplayName = @"Plugins.Cameras.Analysts.AreaMonitoringAnalystName";

    /// <summary>
    /// These analytics have no description key, so an empty string is returned.
    /// </summary>
    private readonly string m_analystDescription = string.Empty;
}

/// <summary>Описывает встроенную камерную аналитику пересечения линии.</summary>
public class LineCrossingAnalystDescription : CameraBuiltInAnalystDescription
{
    /// <summary>Идентификатор аналитики. Константа.</summary>
    public override Guid GetAnalystId() => m_analystGuid;

    /// <summary>Ключ локализации имени аналитики.</summary>
    public override string GetNameKey() => m_analystDisplayName;

    /// <summary>Ключ локализации описания аналитики.</summary>
    public override string GetDescriptionKey() => m_analystDescription;

    private readonly Guid m_analystGuid = AnalystGuids.AnalystId1;

    /// <summary>
    /// The key says LineCrossingDetection while the class is named LineCrossing; the key must match
    /// the resources, not the class name.
    /// </summary>
    private readonly string m_analystDisplayName = @"Plugins.Cameras.Analysts.LineCrossingDetectionAnalystName";

    private readonly string m_analystDescription = string.Empty;
}

/// <summary>Описывает встроенную камерную аналитику распознавания номеров.</summary>
public class PlateRecognitionAnalystDescription : CameraBuiltInAnalystDescription
{
    /// <summary>Идентификатор аналитики. Константа.</summary>
    public override Guid GetAnalystId() => m_analystGuid;

    /// <summary>Ключ локализации имени аналитики.</summary>
    public override string GetNameKey() => m_analystDisplayName;

    /// <summary>Ключ локализации описания аналитики.</summary>
    public override string GetDescriptionKey() => m_analystDescription;

    private readonly Guid m_analystGuid = AnalystGuids.AnalystId2;

    private readonly string m_analystDisplayName = @"Plugins.Cameras.Analysts.PlateRecognitionAnalystName";

    private readonly string m_analystDescription = string.Empty;
}

/// <summary>Описывает встроенную камерную аналитику тепловой тревоги.</summary>
public class ThermalAlarmAnalystDescription : CameraBuiltInAnalystDescription
{
    /// <summary>Идентификатор аналитики. Константа.</summary>
    public override Guid GetAnalystId() => m_analystGuid;

    /// <summary>Ключ локализации имени аналитики.</summary>
    public override string GetNameKey() => m_analystDisplayName;

    /// <summary>Ключ локализации описания аналитики.</summary>
    public override string GetDescriptionKey() => m_analystDescription;

    private readonly Guid m_analystGuid = AnalystGuids.ThermalAlarmAnalystId;

    private readonly string m_analystDisplayName = @"Plugins.Cameras.Analysts.ThermalAlarmAnalystName";

    private readonly string m_analystDescription = string.Empty;
}

/// <summary>Описывает встроенную камерную аналитику получения температуры.</summary>
public class TemperatureReceivingAnalystDescription : CameraBuiltInAnalystDescription
{
    /// <summary>Ключ локализации описания аналитики.</summary>
    public override string GetDescriptionKey() => m_analystDescription;

    /// <summary>Идентификатор аналитики. Константа.</summary>
    public override Guid GetAnalystId() => m_analystGuid;

    /// <summary>Ключ локализации имени аналитики.</summary>
    public override string GetNameKey() => m_analystDisplayName;

    private readonly string m_analystDescription = string.Empty;
    /// <summary>
    /// Unlike the other analytics, this identifier comes from the shared library constants rather
    /// than AnalystGuids.
    /// </summary>
    private readonly Guid m_analystGuid = CameraAnalystsConstants.TemperatureReceivingAnalystGuid;
    private readonly string m_analystDisplayName = @"Plugins.Cameras.Analysts.TemperatureReceivingAnalystName";
}
