/*
 * Maps a tracker class name to the pen used to outline it and to the label shown for it. Both
 * lookups first test the shared animal list, so every animal name gets one pen and one label. The
 * remaining names are matched exactly and case-sensitively in a switch. The pens are static
 * instances, each two units thick, built once and returned to every caller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Gardalor.Analysis.TrackerNS;
using CommonTools.Algorithms.Tracking;
using GUISDK.Themes;
using Localization;
using Strings = Localization.Strings;

internal static class ObjectClassStyles
{
    private const float PenThickness = 2f;

    /// <summary>
    /// A name that is not recognised, including null, falls through the switch to the black default
    /// pen; for example "Car" with a capital letter gets DefaultPen rather than CarPen.
    /// </summary>
    public static Pen GetClassPen(string className)
    {
        if (AnimalClasses.Contains(className))
            return AnimalPen;
        else
        {
            switch (className)
            {
            case "person":
                return PersonPen;
            case "car":
                return CarPen;
            case "bus":
                return BusPen;
            case "truck":
                return TruckPen;
            case "motorbike":
                return MotorbikePen;
            case "bicycle":
                return BicyclePen;
            case "train":
                return TrainPen;
            case "large truck":
                return LargeTruckPen;
            }
            return DefaultPen;
        }
    }

    /// <summary>
    /// A name that is not recognised is returned unchanged as its own label, so a null name yields
    /// null; "person" takes the archive-search human label rather than a tracking string.
    /// </summary>
    public static string GetClassDisplayName(string className)
    {
        if (AnimalClasses.Contains(className))
            return Strings.Plugins.Tracking.Animal;
        else
        {
            switch (className)
            {
            case "person":
                return Strings.GUI.ArchiveSearch.HumanClassName;
            case "car":
                return Strings.Plugins.Tracking.Car;
            case "bus":
                return Strings.Plugins.Tracking.Bus;
            case "truck":
                return Strings.Plugins.Tracking.Truck;
            case "motorbike":
                return Strings.Plugins.Tracking.Motorcycle;
            case "bicycle":
                return Strings.Plugins.Tracking.Bicycle;
            case "train":
                return Strings.Plugins.Tracking.Train;
            case "large truck":
                return Strings.Plugins.Tracking.RoadTrain;
            }
            return className;
        }
    }

    /// <summary>
    /// Both methods check this list before their switch, so adding a name here takes precedence
    /// over any case for that name below.
    /// </summary>
    private static readonly List<string> AnimalClasses = new List<string>() { "bird", "cat", "dog", "horse", "sheep", "cow", "elephant", "bear", "zebra", "giraffe", };
    private static readonly Pen PersonPen = new Pen(new SolidColorBrush(Color.FromRgb(253, 247, 0)), 2.0);
    private static readonly Pen CarPen = new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 117, 255)), 2.0);
    private static readonly Pen BusPen = new Pen(new SolidColorBrush(Color.FromRgb(0, 255, 255)), 2.0);
    private static readonly Pen TruckPen = new Pen(new SolidColorBrush(Color.FromRgb(0, 209, 255)), 2.0);
    /// <summary>
    /// Motorbike and bicycle use the same dark blue colour, so on screen only their labels tell
    /// them apart.
    /// </summary>
    private static readonly Pen MotorbikePen = new Pen(new SolidColorBrush(Color.FromRgb(0, 3, 140)), 2.0);
    private static readonly Pen BicyclePen = new Pen(new SolidColorBrush(Color.FromRgb(0, 3, 140)), 2.0);
    private static readonly Pen TrainPen = new Pen(new SolidColorBrush(Color.FromRgb(143, 0, 255)), 2.0);
    private static readonly Pen LargeTruckPen = new Pen(new SolidColorBrush(Color.FromRgb(255, 0, 255)), 2.0);
    private static readonly Pen AnimalPen = new Pen(new SolidColorBrush(Color.FromRgb(0, 255, 94)), 2.0);
    private static readonly Pen DefaultPen = new Pen(new SolidColorBrush(Color.FromRgb(0, 0, 0)), 2.0);
}
