using System;
using Basic.Device.Analysts.AreaPeopleCounting;

/// <summary>
/// The ids the built-in analysts' visualizer plug-ins are registered for (IPluginHost.RegisterRTVisualizer): the camera
/// analysts' ids of AnalystGuids (003), whose description classes report them, and the area people counter's event.
/// </summary>
internal static class PluginIds
{
    public static readonly Guid LineCrossingVitualUnitId = AnalystGuids.AnalystId1;
    public static readonly Guid ThermalAlarmAnalyst = AnalystGuids.ThermalAlarmAnalystId;
    public static readonly Guid RealtimeTrackingMetadataAnalyst = AnalystGuids.TrackingMetadataAnalystId;
    public static readonly Guid AnalystProviderId = AnalystGuids.AnalystId8;
    public static readonly Guid CameraBuiltInAnalystId = AnalystGuids.AnalystId12;
    public static readonly Guid CameraObjectCounterVirtualUnitId = AnalystGuids.AnalystId12;
    // The path analyst and the car counter have no analyst of their own: their intrusion events are area monitoring's.
    public static readonly Guid CameraPathAnalystVirtualUnitId = AnalystGuids.AnalystId3;
    public static readonly Guid CameraCarCounterVirtualUnitId = AnalystGuids.AnalystId3;
    public static readonly Guid CameraBuiltInAreaPeopleCounterEventGuid = typeof(CameraBuiltInAreaPeopleCounterUpdatedEvent).GUID;
    public static readonly Guid AreaPeopleCounterUpdatedEventId = typeof(CameraBuiltInAreaPeopleCounterUpdatedEvent).GUID;
}

/// <summary>The camera analysts a visualizer plug-in is registered for (AnalystGuids).</summary>
internal static class AnalysisTypes
{
    public static readonly Guid AreaMonitoring = AnalystGuids.AnalystId3;
    public static readonly Guid LineCrossingDetection = AnalystGuids.AnalystId1;
}

/// <summary>The group of the viewer's menu that plug-ins' items go to (MenuAction's first argument).</summary>
internal static class PriorityPosition
{
    public const int Middle = 3;
}

/// <summary>The camera analysts' ids under the names the plate visualizer plug-in gives them (AnalystGuids).</summary>
internal static class AnalystIds
{
    public static readonly Guid PlateRecognitionAnalystId = AnalystGuids.AnalystId2;
}
