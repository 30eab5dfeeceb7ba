/*
 * Exposes Minimum, Maximum, Step, UpperValue and Dates as dependency properties and sizes the
 * thumb of its Track element so that one thumb covers one value slot. Visibility changes, Track
 * size changes and Track value changes all call arrangeTimeScale, which divides Track's width by
 * the count of values from Minimum to Maximum inclusive.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

/// <summary>
/// Interaction logic for RangeSlider.xaml
/// </summary>
public partial class RangeSliderView : UserControl
{
    public int Minimum
    {
        get { return (int)GetValue(MinimumProperty); }
        set
        {
            SetValue(MinimumProperty, value);
        }
    }
    public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(RangeSliderView), new UIPropertyMetadata(0));


    public int UpperValue
    {
        get { return (int)GetValue(UpperValueProperty); }
        set
        {
            SetValue(UpperValueProperty, value);
        }
    }
    public static readonly DependencyProperty UpperValueProperty =
        DependencyProperty.Register("UpperValue", typeof(int), typeof(RangeSliderView), new UIPropertyMetadata(0));

    public int Maximum
    {
        get { return (int)GetValue(MaximumProperty); }
        set
        {
            SetValue(MaximumProperty, value);
        }
    }
    /// <summary>
    /// The default range of 0 to 10 gives 11 slots, so a Track 220 wide gets a 20-wide thumb.
    /// </summary>
    public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(RangeSliderView), new UIPropertyMetadata(10));

    public int Step
    {
        get { return (int)GetValue(StepProperty); }
        set
        {
            SetValue(StepProperty, value);
        }
    }
    public static readonly DependencyProperty StepProperty =
       DependencyProperty.Register("Step", typeof(int), typeof(RangeSliderView), new UIPropertyMetadata(1));

    public List<string> Dates
    {
        get { return (List<string>)GetValue(DatesProperty); }
        set
        {
            SetValue(DatesProperty, value);
        }
    }
    /// <summary>
    /// No default value is given, so Dates starts as null until something sets it.
    /// </summary>
    public static readonly DependencyProperty DatesProperty =
      DependencyProperty.Register("Dates", typeof(List<string>), typeof(RangeSliderView), new UIPropertyMetadata());

    public RangeSliderView()
    {
        InitializeComponent();
        Loaded += RangeSlider_Loaded;
        IsVisibleChanged += RangeSlider_IsVisibleChanged;
    }

    /// <summary>
    /// While the control has no width, arrangeTimeScale skips its work, so it runs again when
    /// visibility changes.
    /// </summary>
    void RangeSlider_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        arrangeTimeScale();
    }

    /// <summary>
    /// Track handlers are attached on Loaded rather than in the constructor; any earlier
    /// attachment is removed first, so each handler is attached once.
    /// </summary>
    void RangeSlider_Loaded(object sender, RoutedEventArgs e)
    {
        Track.ValueChanged -= SliderValueChanged;
        Track.SizeChanged -= MainSlider_SizeChanged;
        Track.ValueChanged += SliderValueChanged;
        Track.SizeChanged += MainSlider_SizeChanged;
    }

    private void MainSlider_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        arrangeTimeScale();
    }

    private void SliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        Track.Value = Track.Value;
        arrangeTimeScale();
    }

    private void arrangeTimeScale()
    {
        // The guard reads the control's own width, not Track's; below 0.01 the thumb width is left
        // unchanged.
        if (Math.Abs(this.ActualWidth) > 0.01)
        {
            int delta = Maximum - Minimum;
            // Example: Minimum 2 and Maximum 5 give delta 3 and four slots, so a Track 200 wide
            // gets a thumb of 50. The range is read only when one of the three events fires, so
            // changing Minimum or Maximum alone does not resize the thumb.
            Track.ThumbWidth = Track.ActualWidth / (delta + 1);
        }
    }
}
