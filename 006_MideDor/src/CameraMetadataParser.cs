using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Basic.Device.Analysts.TrackingMetadata;

/// <summary>
/// Стандартный парсер метаданных объектов во встроенной аналитике камер
/// </summary>
internal static class CameraMetadataParser
{
    /// <summary>
    /// Парсит объекты в стандартной встроенной аналитике Axis
    /// </summary>
    /// <param name="xml">
    /// Объекты,
    /// переданные в формате xml
    /// </param>
    /// <returns>
    /// Список объектов
    /// </returns>
    public static List<CameraBuiltInTrackingMetadataEvent> ParseObjects(
        XContainer xml)
    {
        // A null container yields an empty list, never null.
        var objs = new List<CameraBuiltInTrackingMetadataEvent>();
        if (xml == null)
            return objs;
        var descendants = xml.Descendants(XName.Get(
            "Object")).ToList();
        // Descendants finds Object elements at any depth, so nested containers need no separate
        // handling.
        foreach (XElement el in descendants)
        {
            // A missing ObjectId attribute passes null to Convert.ToInt32, which gives 0;
            // non-numeric text throws FormatException.
            var objectId = Convert.ToInt32(el.Attribute(
                XName.Get("ObjectId"))?.Value);
            var rect = ParseRectangle(el);
            var tracked = ParseTracked(el);
            TrackingObjectType type = ParseType(el);
            TrackingObjectSubType subType = ParseSubType(el);
            var trackingEvent = new CameraBuiltInTrackingMetadataEvent(objectId, 
                type, subType, tracked,rect);
            objs.Add(trackingEvent);
        }
        return objs;
    }

    /// <summary>
    /// Парсит прямоугольник объекта
    /// </summary>
    /// <param name="xml">
    /// Текущий объект
    /// </param>
    /// <returns>
    /// Координаты углов в пикселях
    /// </returns>
    private static List<PointF> ParseRectangle(
        XContainer xml)
    {
        List<PointF> rect = new List<PointF>();
        // Every Point below the object is taken in document order; a point lacking x or y comes in
        // as PointF.Empty.
        var descendants = xml.Descendants(XName.Get(
            "Point")).ToList();
        var rectPoints = descendants.Select(ParsePoint);
        rect.AddRange(rectPoints);
        return rect;
    }

    /// <summary>
    /// Парсит координаты центра объекта
    /// </summary>
    /// <param name="xml">
    /// Текущий объект.
    /// </param>
    /// <returns>
    /// Координаты центра объекта в пикселях.
    /// </returns>
    private static PointF ParseTracked(
        XContainer xml)
    {
        var trackedTag = xml.Descendants(XName.Get(
            "CenterOfGravity")).FirstOrDefault();
        // A missing centre and a point without coordinates both give PointF.Empty, so they cannot
        // be told apart from a real point at 0,0.
        if (trackedTag == null)
            return PointF.Empty;
        var point = ParsePoint(trackedTag);
        return point;
    }

    /// <summary>
    /// Парсит тип объекта
    /// </summary>
    /// <param name="xml">
    /// Текущий объект.
    /// </param>
    /// <returns>
    /// Тип объекта.
    /// </returns>
    private static TrackingObjectType ParseType(
        XContainer xml)
    {
        TrackingObjectType type = TrackingObjectType.None;
        var typeElement = xml.Descendants(XName.Get(
                "ClassCandidate")).FirstOrDefault();
        var typeTagElement = typeElement?.Element(XName.Get("Type"));
        if (typeTagElement == null)
            return type;
        var typeTag = typeTagElement.Value;
        // Matching is a case-sensitive substring test; the first branch that matches wins, and any
        // other text stays Unknown.
        if (typeTag.Contains("person"))
            type = TrackingObjectType.Person;
        else if (typeTag.Contains("human"))
            type = TrackingObjectType.Person;
        else if (typeTag.Contains("vehical"))
            type = TrackingObjectType.Vehicle;
        return type;
    }

    /// <summary>
    /// Парсит подтип объекта
    /// </summary>
    /// <param name="xml">
    /// Текущий объект.
    /// </param>
    /// <returns>
    /// Подтип объекта.
    /// </returns>
    private static TrackingObjectSubType ParseSubType(
        XContainer xml)
    {
        TrackingObjectSubType type = TrackingObjectSubType.None;
        var typeTag = xml.Descendants(XName.Get(
                "OtherTypes")).FirstOrDefault();
        var typeTag1 = typeTag?.Element(XName.Get("Type"));
        if (typeTag1 == null)
            return type;
        var typeStr = typeTag1.Value;
        // Case-sensitive substring test in this order; text matching none of the names leaves
        // Unknown.
        if (typeStr.Contains("car"))
            type =  TrackingObjectSubType.Car;
        else if (typeStr.Contains("bike"))
            type =  TrackingObjectSubType.Bike;
        else if (typeStr.Contains("truck"))
            type = TrackingObjectSubType.Truck;
        return type;
    }

    /// <summary>
    /// Парсит точку.
    /// </summary>
    /// <param name="point">
    /// Линейный xml элемент, содержащий координаты точки.
    /// </param>
    /// <returns>
    /// Точка, содержащая нормализованные координаты x и y.
    /// </returns>
    private static PointF ParsePoint(
        XElement point)
    {
        var xRawAttr = point.Attribute(
            "x");
        var yRawAttr = point.Attribute("y");
        if (xRawAttr == null || yRawAttr == null)
            return PointF.Empty;
        var xRawStr = xRawAttr.Value;
        var yRawStr = yRawAttr.Value;
        //Из за неизвестной причины координаты х-y объектов появляются
        //в формате х- вправо 1-влево y-вниз 1-вверх.
        //Преоразовываем в nomalized 0-1
        var xRaw = float.Parse(xRawStr, CultureInfo.InvariantCulture);
        var yRaw = float.Parse(yRawStr, CultureInfo.InvariantCulture);
        // Raw -1..1 maps to 0..1: -1 gives 0, 0 gives 0.5, 0.5 gives 0.75. Values outside -1..1
        // are not clamped.
        var x = (1f + xRaw) / 2;
        // The y axis is also flipped: raw 1 gives 0, raw -1 gives 1, raw 0.5 gives 0.25.
        var y = 1f - (1f + yRaw) / 2;
        var pt = new PointF(x, y);
        return pt;
    }
}
