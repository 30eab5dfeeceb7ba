using System;

/// <summary>
/// Fixed analytic identifiers. ThermalAlarmAnalystId, TamperingAnalystId and
/// TrackingMetadataAnalystId are returned by the matching description classes. Changing a value
/// changes the identifier those classes report.
/// </summary>
public static class AnalystGuids
{
    public static readonly Guid ThermalAlarmAnalystId = new Guid("4688D2F0-2FBF-4BB2-AF54-5B78FF8B2963");

    public static readonly Guid AnalystId1 = new Guid("86E08ECE-B459-4CE0-9F78-01569478C98E");

    public static readonly Guid AnalystId2 = new Guid("35C752C1-BC40-46BB-9541-3A46D423E6F5");

    public static readonly Guid AnalystId3 = new Guid("63AA4816-E388-4CBF-B48C-96FF101E15FB");

    public static readonly Guid AnalystId4 = new Guid("69A6FB86-9DFF-4B99-84E0-A67058A61681");

    public static readonly Guid TamperingAnalystId = new Guid("95EEC6E8-BF61-4DA4-BB24-D16FEA6FADE7");

    public static readonly Guid AnalystId5 = new Guid("97B9BC9F-32B3-41B8-AF52-FC8FEAA3E987");

    public static readonly Guid AnalystId6 = new Guid("D7D47232-3303-4479-A0D3-E344B89BA8A5");

    public static readonly Guid AnalystId7 = new Guid("04970E9B-88A0-4327-B084-4FE14751ABF9");

    public static readonly Guid AnalystId8 = new Guid("5A21E7AD-7612-4630-AC2C-20F073ED439C");

    public static readonly Guid AnalystId9 = new Guid("1074A17E-7F93-49AD-8475-FBD9E43DB6AE");

    public static readonly Guid AnalystId10 = new Guid("57866999-8B4C-4707-ACFF-9A06435B4071");

    /// <summary>
    /// ID аналитика, отвечающего за получение метаданных о детектируемых объектах
    /// </summary>
    public static readonly Guid TrackingMetadataAnalystId = new Guid("F2D7AC5A-CFB1-434C-9888-91D16D86E017");

    public static readonly Guid AnalystId11 = new Guid("BABA1A62-0851-42C7-BA83-AC9DA24391B4");

    public static readonly Guid AnalystId12 = new Guid("63B16F70-3319-4219-8626-922EF458FA08");

    public static readonly Guid AnalystId13 = new Guid("2CC2226D-6A13-4DAF-993A-10C7816616B1");

    // The object detection and queue analysts' ids, under the names their descriptions read: the two ids above
    // that no description names (which is which is not fixed by any file: taken in the order they stand).
    public static readonly Guid ObjectDetectionAnalystGuid = AnalystId6;

    public static readonly Guid QueueManagerAnalystGuid = AnalystId7;

}
