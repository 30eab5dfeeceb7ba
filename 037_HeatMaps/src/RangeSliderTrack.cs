/*
 * A Slider subclass that adds four dependency properties, Dates, InvisibleWidth, Thickness and
 * ThumbWidth, which hold values for binding and have no change callbacks.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

public class RangeSliderTrack : Slider
{

    public List<string> Dates
    {
        get { return (List<string>)GetValue(DatesProperty); }
        set
        {
            SetValue(DatesProperty, value);
        }
    }
    public static readonly DependencyProperty DatesProperty =
      DependencyProperty.Register("Dates", typeof(List<string>), typeof(RangeSliderTrack), new UIPropertyMetadata());

    public double InvisibleWidth
    {
        get { return (double)GetValue(InvisibleWidthProperty); }

        set { SetValue(InvisibleWidthProperty, value); }
    }

    /// <summary>
    /// The Dependency Property
    /// </summary>
    public static readonly DependencyProperty InvisibleWidthProperty = DependencyProperty.Register("InvisibleWidth", typeof(double), typeof(RangeSliderTrack), new UIPropertyMetadata(0.0));

    public Thickness Thickness
    {
        get { return (Thickness)GetValue(ThicknessProperty); }
        set
        {
            SetValue(ThicknessProperty, value);
        }
    }
    /// <summary>
    /// With no default given, Thickness starts as a zero Thickness and Dates as null.
    /// </summary>
    public static readonly DependencyProperty ThicknessProperty =
        DependencyProperty.Register("Thickness", typeof(Thickness), typeof(RangeSliderTrack), new UIPropertyMetadata());



    public double ThumbWidth
    {
        get { return (double)GetValue(ThumbWidthProperty); }
        set
        {
            SetValue(ThumbWidthProperty, value);
        }
    }

    /// <summary>
    /// The 6.0 default holds only until RangeSliderView's arrangeTimeScale writes a width computed
    /// from its range.
    /// </summary>
    public static readonly DependencyProperty ThumbWidthProperty =
        DependencyProperty.Register("ThumbWidth", typeof(double), typeof(RangeSliderTrack), new UIPropertyMetadata(6.0));
}
