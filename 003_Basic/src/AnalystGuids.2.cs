/*
 * Fixed identifiers of the built-in camera analysts, kept as static readonly Guid values so that
 * analyst descriptions and other code can refer to them by name.
 */
using System;

public static class AnalystGuids
{
    public static readonly Guid ThermalAlarmAnalystId = new Guid("4688D2F0-2FBF-4BB2-AF54-5B78FF8B2963");
    public static readonly Guid LineCrossingAnalystId = new Guid("86E08ECE-B459-4CE0-9F78-01569478C98E");
    public static readonly Guid PlateRecognitionAnalystId = new Guid("35C752C1-BC40-46BB-9541-3A46D423E6F5");
    public static readonly Guid AreaMonitoringAnalystId = new Guid("63AA4816-E388-4CBF-B48C-96FF101E15FB");
}
