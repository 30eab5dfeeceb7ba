/*
 * Holds one alert zone and its detection options for the settings UI, and rechecks them as
 * properties change. One constructor copies an existing AlertInfo and the other builds a default
 * zone; ToAlertInfo turns the current values back into an AlertInfo. Setters store the value
 * through NotifyPropertySet and then run validators that mark properties valid or invalid with a
 * hint. The rules are that at least one detection kind is on, that the color list is non-empty
 * while color detection is on, and that a MovingInZone polygon has three or more points with no
 * crossing edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using CommonTools.Algorithms.Tracking;
using GUISDK.Helpers;
using HardHatDetection.Common;
using Localization;
using Strings = Localization.Strings;

class AlertZoneDetails : BaseViewModel
{
    /// <summary>
    /// Kept from construction and passed to ToAlertInfo, so the rebuilt zone keeps the id of the
    /// zone it was made from.
    /// </summary>
    private readonly Guid _zoneId;

    public AlertZoneDetails(AlertInfo alertInfo)
    {
        var zone = alertInfo.AlertZone;
        _zoneId = zone.ZoneId;
        // AlertType is assigned before Points because the Points setter runs ValidatePoints, which
        // chooses its checks by AlertType.
        AlertType = zone.Type;
        Name = zone.Name;
        Points = zone.Points;
        Direction = zone.Direction;
        NeedDetectHardHats = alertInfo.DetectHardHats;
        NeedDetectSafetyVests = alertInfo.DetectSafetyVests;
        NeedDetectClothesColor = alertInfo.DetectClothesColor;
        ClothesColors = alertInfo.ClothesColors
            .Select(c => c.ConvertColor())
            .ToList();
    }

    public AlertZoneDetails()
    {
        var zone = new AlertZone(AlertZoneType.MovingInZone);
        _zoneId = zone.ZoneId;
        AlertType = zone.Type;
        Name = zone.Name;
        // A unit square of four points, enough for the three-point minimum in ValidatePoints.
        Points = new List<System.Windows.Point> {
            new System.Windows.Point(0, 0),
            new System.Windows.Point(1, 0),
            new System.Windows.Point(1, 1),
            new System.Windows.Point(0, 1),
        };
        Direction = zone.Direction;
        // Hard hat detection starts on so ValidateRequirements finds one option enabled, and White
        // gives the color list an entry for when color detection is turned on.
        NeedDetectHardHats = true;
        NeedDetectSafetyVests = false;
        NeedDetectClothesColor = false;
        ClothesColors = new List<Color> { Colors.White };
    }

    public AlertZoneType AlertType
    {
        get { return NotifyPropertyGet(() => AlertType); }
        set { NotifyPropertySet(() => AlertType, value); }
    }

    public string Name
    {
        get { return NotifyPropertyGet(() => Name); }
        set { NotifyPropertySet(() => Name, value); }
    }

    public List<System.Windows.Point> Points
    {
        get { return NotifyPropertyGet(() => Points); }
        set
        {
            NotifyPropertySet(() => Points, value);
            ValidatePoints();
        }
    }

    public AlertZoneDirection Direction
    {
        get { return NotifyPropertyGet(() => Direction); }
        set { NotifyPropertySet(() => Direction, value); }
    }

    public bool NeedDetectHardHats
    {
        get { return NotifyPropertyGet(() => NeedDetectHardHats); }
        set
        {
            NotifyPropertySet(() => NeedDetectHardHats, value);
            ValidateRequirements();
        }
    }

    public bool NeedDetectSafetyVests
    {
        get { return NotifyPropertyGet(() => NeedDetectSafetyVests); }
        set
        {
            NotifyPropertySet(() => NeedDetectSafetyVests, value);
            ValidateRequirements();
        }
    }

    public bool NeedDetectClothesColor
    {
        get { return NotifyPropertyGet(() => NeedDetectClothesColor); }
        set
        {
            NotifyPropertySet(() => NeedDetectClothesColor, value);
            ValidateRequirements();
            ValidateClothesColors();
        }
    }

    public IEnumerable<Color> ClothesColors
    {
        get { return NotifyPropertyGet(() => ClothesColors); }
        set
        {
            NotifyPropertySet(() => ClothesColors, value);
            ValidateClothesColors();
        }
    }

    public bool UseAdvancedTracking
    {
        get { return NotifyPropertyGet(() => UseAdvancedTracking); }
        set
        {
            NotifyPropertySet(() => UseAdvancedTracking, value);
            ValidateRequirements();
            ValidateClothesColors();
        }
    }

    /// <summary>
    /// Colors go through ConvertColor into a new list, and a new AlertZone is built from the kept
    /// _zoneId and the current name, type, points and direction.
    /// </summary>
    public AlertInfo ToAlertInfo()
    {
        var colors = ClothesColors
            .Select(c => c.ConvertColor())
            .ToList();
        var alertZone = new AlertZone(_zoneId, Name, AlertType, Points, Direction);
        return new AlertInfo(NeedDetectHardHats, NeedDetectSafetyVests, NeedDetectClothesColor, colors, alertZone);
    }

    /// <summary>
    /// At least one of the three detection options must be on. All three are marked together, so
    /// the error shows on every checkbox and clears on all of them once any one is ticked. For
    /// example, unticking hard hats while vests and color are off marks all three invalid.
    /// </summary>
    private void ValidateRequirements()
    {
        if (NeedDetectHardHats || NeedDetectClothesColor || NeedDetectSafetyVests)
        {
            MarkPropertyValid(() => NeedDetectHardHats);
            MarkPropertyValid(() => NeedDetectSafetyVests);
            MarkPropertyValid(() => NeedDetectClothesColor);
        }
        else
        {
            MarkPropertyInvalid(() => NeedDetectHardHats);
            MarkPropertyInvalid(() => NeedDetectSafetyVests);
            MarkPropertyInvalid(() => NeedDetectClothesColor);
        }
    }

    private void ValidateClothesColors()
    {
        // The constructors reach this through the NeedDetectClothesColor setter before
        // ClothesColors is assigned, so nothing is marked when no list is set.
        if (ClothesColors == null)
        {
            return;
        }
        // An empty list is an error only while color detection is on; with it off, any list is
        // valid.
        if (NeedDetectClothesColor && !ClothesColors.Any())
        {
            MarkPropertyInvalid(() => ClothesColors, Strings.Plugins.HardHatDetection.ColorsCountHint);
        }
        else
        {
            MarkPropertyValid(() => ClothesColors);
        }
    }

    private void ValidatePoints()
    {
        // Only MovingInZone zones are checked as polygons; every other type passes whatever its
        // points are.
        if (AlertType != AlertZoneType.MovingInZone)
        {
            MarkPropertyValid(() => Points);
            return;
        }

        if (Points == null || Points.Count < 3)
        {
            MarkPropertyInvalid(() => Points, Strings.Plugins.HardHatDetection.InvalidZoneBoundariesHint);
            return;
        }

        // Each edge from point i to i+1 is tested against every later edge. When j reaches the
        // last point, that edge closes the polygon back to Points[0]. For four points, edge 0-1 is
        // tested against 1-2, 2-3 and 3-0. The first intersection found marks Points invalid and
        // ends the check.
        for (var i = 0; i < Points.Count - 1; i++)
        {
            System.Windows.Point p1, p2;
            if (i == Points.Count - 1)
            {
                p1 = Points[Points.Count - 1];
                p2 = Points[0];
            }
            else
            {
                p1 = Points[i];
                p2 = Points[i + 1];
            }
            for (var j = i + 1; j < Points.Count; j++)
            {
                System.Windows.Point p3, p4;
                if (j == Points.Count - 1)
                {
                    p3 = Points[Points.Count - 1];
                    p4 = Points[0];
                }
                else
                {
                    p3 = Points[j];
                    p4 = Points[j + 1];
                }
                if (GeometryHelpers2.SegmentsIntersect(p1, p2, p3, p4))
                {
                    MarkPropertyInvalid(() => Points, Localization.Strings.Plugins.HardHatDetection.InvalidZoneBoundariesHint);
                    return;
                }
            }
        }

        MarkPropertyValid(() => Points);
    }
}
