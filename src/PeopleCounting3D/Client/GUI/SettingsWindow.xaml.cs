/*
 * Edits the people counting settings of one channel and the counter reset settings. The
 * constructor copies both settings objects into private fields and then shows those fields in the
 * controls. While the user edits, the event handlers update the fields. GetChannelSettings and
 * GetGeneralSettings build new settings objects from the fields and from the segment selector's
 * current points. The constructor fills ResetPeriodComboBox before it selects an index, because
 * SelectedIndex needs items to point at.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Interop;
using GUISDK;
using GUISDK.Helpers;
using PeopleCounting3D.Client.GUI;
using PeopleCounting3D.Common;
using Binding = System.Windows.Data.Binding;
using ComboBox = System.Windows.Controls.ComboBox;
using Orientation = System.Windows.Controls.Orientation;
using UserControl = System.Windows.Controls.UserControl;

namespace PeopleCounting3D.Client.GUI
{
    /// <summary>
    /// These are the minimum human heights the user can pick. Each value is 100 to 170 in steps of
    /// 10, and each carries a localization key as its description.
    /// </summary>
    enum HumanHeightValues
    {
        [Description("Plugins.PeopleCounting3D.H100cm")]
        H100Cm = 100,
        [Description("Plugins.PeopleCounting3D.H110cm")]
        H110Cm = 110,
        [Description("Plugins.PeopleCounting3D.H120cm")]
        H120Cm = 120,
        [Description("Plugins.PeopleCounting3D.H130cm")]
        H130Cm = 130,
        [Description("Plugins.PeopleCounting3D.H140cm")]
        H140Cm = 140,
        [Description("Plugins.PeopleCounting3D.H150cm")]
        H150Cm = 150,
        [Description("Plugins.PeopleCounting3D.H160cm")]
        H160Cm = 160,
        [Description("Plugins.PeopleCounting3D.H170cm")]
        H170Cm = 170,
    }
}

/// <summary>
/// Interaction logic for SettingsWindow.xaml
/// </summary>
public sealed partial class PeopleCounting3DSettingsWindow : Window
{
    short _minHumanHeight;
    private ZoneBase _zone;
    private bool _isManualSettings;
    private DateTime _zeroCountingTime;
    private CounterResetPeriod _resetPeriod;
    bool _useReset;


    public PeopleCounting3DSettingsWindow(Guid mcChannelId, ChannelSpecificSettings channelSettings, GeneralSettings generalSettings)
    {
        this.InitializeComponent();

        this.OnGui_Load(channelSettings, mcChannelId);
        this.OnGeneralSettings_Load(generalSettings);

        

        // A stored height of 1500 becomes 150, which selects H150Cm.
        this.MinHumanHeightComboBox.SelectedValue = MakeCmToMinHeight(this._minHumanHeight);
        this.LoadRadioButton(this._isManualSettings);

        this.ShowExpertSettings(false);

        foreach (CounterResetPeriodType item in Enum.GetValues(typeof(CounterResetPeriodType)))
        {
            ResetPeriodComboBox.Items.Add(item.GetLocalizedDescription());
        }

        // The time is stored in UTC, so it is shown here in local time.
        DateTimeSelector1.DateTimeLocal = this._zeroCountingTime.ToLocalTime();

        this.LoadResetPeriod(this._resetPeriod);

        this.UseResetCheckBox.IsChecked = this._useReset;

    }


    /// <summary>
    /// удается вытащить данные из окон
    /// </summary>
    public ChannelSpecificSettings GetChannelSettings()
    {
        // In automatic mode the zone is cleared from the field itself, so later calls also return
        // a null zone.
        if (!this._isManualSettings)
            this._zone = null;


        // The line points are read at call time, so they include any dragging or swapping the user
        // has done.
        var line1 = this.DrawingControl.SegmentSelector.Point1;
        var line2 = this.DrawingControl.SegmentSelector.Point2;

        var res = new ChannelSpecificSettings((short)this._minHumanHeight, line1, line2, this._zone);

        return res;
    }

    public GeneralSettings GetGeneralSettings()
    {
        var res = new GeneralSettings(this._zeroCountingTime, this._resetPeriod, this._useReset);

        return res;
    }

    private void LoadResetPeriod(CounterResetPeriod resetPeriod)
    {
        // The enum value is used as the list index. It matches the right item only when the enum
        // values run 0, 1, 2 and so on, in the order Enum.GetValues lists them.
        int sliderIndex = (int)resetPeriod.RpType;
        this.ResetPeriodComboBox.SelectedIndex = sliderIndex;
    }

    /// <summary>
    /// Converts a stored minimum human height to a value of the height list
    /// </summary>
    /// <param name="cm">stored minimum human height</param>
    private static HumanHeightValues MakeCmToMinHeight(double cm)
    {
        // Integer division drops the remainder: 1580 gives 15 and then 150. A stored value of 150
        // gives 10, which is not defined, so the method falls back to H150Cm.
        var res = ((int)cm)/100*10;

        if (Enum.IsDefined(typeof (HumanHeightValues), res))
        {
            return (HumanHeightValues)res;
        }

        return HumanHeightValues.H150Cm;

    }


    /// <summary>
    /// Checks the radio button of the zone setup mode
    /// </summary>
    private void LoadRadioButton(bool boolean)
    {

        if (boolean)
            this.ManualZoneRadioButton.IsChecked = true;
        else
            this.AutomaticZoneRadioButton.IsChecked = true;

    }

    private void ShowExpertSettings(bool show)
    {
        // Showing the expert settings widens the panel background to gray and halves the side
        // margins. Hiding them restores a white background and side margins of 30.
        if (show)
        {
            this.btnExpert.Content = Localization.Strings.GUI.Tracker.PCSettingsControl.HideMiscSettings;
            this.TabExpertSettings.Visibility = Visibility.Visible;
            this.MiscSettingsBorder.Visibility = Visibility.Visible;
            this.OuterStackPanel.Background = GUISDK.Themes.StyleDictionary.MainGrayBackgroundBrush;
            this.MiscSettingsPanel.Margin = new Thickness(60, 20, 60, 20);
        }
        else
        {
            this.btnExpert.Content = Localization.Strings.GUI.Tracker.PCSettingsControl.ShowMiscSettings;
            this.TabExpertSettings.Visibility = Visibility.Collapsed;
            this.MiscSettingsBorder.Visibility = Visibility.Collapsed;
            this.OuterStackPanel.Background = GUISDK.Themes.StyleDictionary.WhiteBrush;
            this.MiscSettingsPanel.Margin = new Thickness(30, 20, 30, 20);
        }
    }

    private void OnGui_Load(ChannelSpecificSettings settings, Guid mcChannelId)
    {
        this._minHumanHeight = settings.MinHumanHeight;

        Point line1 = settings.LinePoint1;

        Point line2 = settings.LinePoint2;

        if (settings.Zone != null)
        {
            // A new ZoneBase is built from the stored zone's Map, rather than keeping the settings
            // object's zone.
            this._zone = new ZoneBase(settings.Zone.Map);
        }

        this._isManualSettings = settings.UsingManualZoneSetup;

        this.DrawingControl.PlayVideo(mcChannelId);

        // После того, как DrawingControl загрузился
        this.DrawingControl.SegmentSelector.SetSegmentCoordinates(line1, line2);
        
        this.OnGui_LoadZone(mcChannelId);

    }

    /// <summary>
    /// This binds the editor's zone list two-way to this window's ZonesList path. If no zone was
    /// loaded, the editor gets a default 40 by 30 zone.
    /// </summary>
    private void OnGui_LoadZone(Guid mcChannelId)
    {
        Binding zoneListBinding = new Binding
        {
            Path = new PropertyPath("ZonesList"),
            Mode = BindingMode.TwoWay,
            Source = this
        };

        this.ZoneEditor.SetBinding(ZoneEditorBrush.ZoneListProperty, zoneListBinding);

        if (this._zone == null)
        {
            this._zone = new ZoneBase(40, 30);
        }

        // The editor always receives exactly one zone, the one that GetChannelSettings later
        // returns.
        Collection<ZoneBase> zones = new Collection<ZoneBase> { this._zone };

        this.ZoneEditor.Initialize(mcChannelId, zones);
        
    }

    private void OnGeneralSettings_Load(GeneralSettings settings)
    {
        this._zeroCountingTime = settings.ZeroCountingTime;
        this._resetPeriod = settings.ResetPeriod;
        this._useReset = settings.UseReset;
    }

    private void eMinHeight_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var comboBox = sender as ComboBox;

        if (comboBox?.SelectedItem == null)
            return;

        // This reverses MakeCmToMinHeight: selecting H150Cm stores 1500.
        this._minHumanHeight = (short)((int)comboBox.SelectedItem * 10);
    }

    /// <summary>
    /// If the new size pushes the window past the right or bottom edge of its screen's working
    /// area, the window is centred on that axis. For a working area at Left 0 with Width 1920 and a
    /// new Width of 1000, Left becomes 460.
    /// </summary>
    private void OnGui_SizeChanged(object sender, SizeChangedEventArgs e)
    {

        Screen theScreen = System.Windows.Forms.Screen.FromHandle((new WindowInteropHelper(this)).Handle);

        System.Drawing.Rectangle rectangle = theScreen.WorkingArea;

        if (this.Left + e.NewSize.Width > rectangle.Right)
            this.Left = (rectangle.Width - e.NewSize.Width) / 2d + rectangle.Left;

        if (this.Top + e.NewSize.Height > rectangle.Bottom)
            this.Top = (rectangle.Height - e.NewSize.Height) / 2d + rectangle.Top;

        // This compares the window's Height rather than e.NewSize. If the window is taller than
        // the working area, the content grid is capped at the working area height.
        if (theScreen.WorkingArea.Height < this.Height)
            this.ContentGrid.MaxHeight = theScreen.WorkingArea.Height;
    }

    private void ExpertButton_OnClick(object sender, RoutedEventArgs e)
    {
        // If the expert tab is collapsed, the click shows the expert settings; otherwise it hides
        // them.
        this.ShowExpertSettings(this.TabExpertSettings.Visibility == Visibility.Collapsed);
    }

    private void SwapPoints_OnClick(object sender, RoutedEventArgs e)
    {
        this.DrawingControl.SegmentSelector.SwapPoints();
    }

    private void SetUpMode_Checked(object sender, RoutedEventArgs e)
    {
        // Any sender other than the manual button counts as automatic mode. Hidden keeps the
        // editor's layout space while it is not shown.
        if (Equals(sender, ManualZoneRadioButton))
        {
            this.ZoneEditor.Visibility = Visibility.Visible;
            this._isManualSettings = true;
        }
        else
        {
            this.ZoneEditor.Visibility = Visibility.Hidden;
            this._isManualSettings = false;
        }
    }

    private void ResetPeriod_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // When nothing is selected, SelectedIndex is -1, and that value is cast to the enum as it
        // is.
        this._resetPeriod = new CounterResetPeriod((CounterResetPeriodType)this.ResetPeriodComboBox.SelectedIndex);
    }

    private void OnCheckedEvent(object sender, RoutedEventArgs e)
    {
        this._useReset = true;
    }

    private void OnUncheckedEvent(object sender, RoutedEventArgs e)
    {
        this._useReset = false;
    }

    private void OnResetButtonClicked(object sender, RoutedEventArgs e)
    {
        // The selector holds local time, so the time is converted back to UTC to match what the
        // constructor loaded.
        this._zeroCountingTime = this.DateTimeSelector1.DateTimeLocal.ToUniversalTime();
    }
}
