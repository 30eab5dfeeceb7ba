/*
 * One row of the plate recognition list, built once from a CameraBuiltInPlateRecognitionEvent. The
 * constructor copies the plate text, image, direction, lane, country and extra text;
 * PlateRecognitionListViewModel later sets the width, height and additional-info settings from its
 * owner panel. DateTime is fixed at construction and is what the list sorts and de-duplicates on
 * together with PlateStr. TooltipText is rebuilt from the current properties on every read.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.PlateRecognition;
using GUISDK.Helpers;

class PlateRecognitionItemViewModel : BaseViewModel
{
    /// <summary>
    /// Raw extra text from the event; it appears only in the tooltip after reformatting in
    /// PrepareTooltipText.
    /// </summary>
    readonly string _additionalString;
    readonly DateTime _dateTime;

    public PlateRecognitionItemViewModel(CameraBuiltInPlateRecognitionEvent evnt, Guid channelId,
        bool isAlarm)
    {
        // IsAlarm is set first, and only the tooltip adds an alarm line from it.
        IsAlarm = isAlarm;

        _dateTime = evnt.EventTime;
        ChannelId = channelId;

        var plate = evnt.PlateText;
        var image = evnt.PlateImage;

        // Holds the unchanged plate text, the same value assigned to PlateStr below.
        PlateStrWithSpaces = plate;

        // A null or empty image leaves PlateImage null instead of calling the converter.
        if (image != null && image.Length > 0)
        {
            PlateImage = ImageHelper.ToBitmapImage(image);
        }

        PlateStr = evnt.PlateText;
        Direction = evnt.GetLocalizedDirection();
        LaneNumber = evnt.LaneNumber;
        Country = evnt.GetLocalizedCountry();
        _additionalString = evnt.GetAdditionalString();
    }

    /// <summary>
    /// Read-only and not notifying, since the event time never changes after construction.
    /// </summary>
    public DateTime DateTime => _dateTime;

    /// <summary>
    /// ShowAdditionalInfo and the three size properties are not set by the constructor; the list
    /// view model copies them from its owner panel on insert and on every SetPanelVisible call.
    /// </summary>
    public bool ShowAdditionalInfo
    {
        get { return NotifyPropertyGet(() => ShowAdditionalInfo); }
        set { NotifyPropertySet(() => ShowAdditionalInfo, value); }
    }

    public double AdditionalInfoWidth
    {
        get { return NotifyPropertyGet(() => AdditionalInfoWidth); }
        set { NotifyPropertySet(() => AdditionalInfoWidth, value); }
    }

    public double ItemWidth
    {
        get { return NotifyPropertyGet(() => ItemWidth); }
        set { NotifyPropertySet(() => ItemWidth, value); }
    }

    public double ItemHeight
    {
        get { return NotifyPropertyGet(() => ItemHeight); }
        set { NotifyPropertySet(() => ItemHeight, value); }
    }

    public Guid ChannelId
    {
        get { return NotifyPropertyGet(() => ChannelId); }
        set { NotifyPropertySet(() => ChannelId, value); }
    }

    public string PlateStr
    {
        get { return NotifyPropertyGet(() => PlateStr); }
        set { NotifyPropertySet(() => PlateStr, value); }
    }

    public string PlateStrWithSpaces
    {
        get { return NotifyPropertyGet(() => PlateStrWithSpaces); }
        set { NotifyPropertySet(() => PlateStrWithSpaces, value); }
    }

    public BitmapImage PlateImage
    {
        get { return NotifyPropertyGet(() => PlateImage); }
        set { NotifyPropertySet(() => PlateImage, value); }
    }

    public DrawingBrush GroupsBrush
    {
        get { return NotifyPropertyGet(() => GroupsBrush); }
        set { NotifyPropertySet(() => GroupsBrush, value); }
    }

    public string Direction
    {
        get { return NotifyPropertyGet(() => Direction); }
        set { NotifyPropertySet(() => Direction, value); }
    }

    public int LaneNumber
    {
        get { return NotifyPropertyGet(() => LaneNumber); }
        set { NotifyPropertySet(() => LaneNumber, value); }
    }

    public string Country
    {
        get { return NotifyPropertyGet(() => Country); }
        set { NotifyPropertySet(() => Country, value); }
    }

    public bool IsAlarm
    {
        get { return NotifyPropertyGet(() => IsAlarm); }
        set { NotifyPropertySet(() => IsAlarm, value); }
    }

    /// <summary>
    /// The getter ignores any value passed to the setter and always returns freshly built text.
    /// </summary>
    public string TooltipText
    {
        get
        {
            return PrepareTooltipText();
        }
        set
        {
            NotifyPropertySet(() => TooltipText, value);
        }
    }

    string PrepareTooltipText()
    {
        var alarmTooltip = "";

        // The alarm line is placed right after the date block, before direction, lane and country.
        if (IsAlarm)
        {
            alarmTooltip = Environment.NewLine + Localizer.Text("AutoVPRSPlugin.Reports.AlarmTooltip");
        }

        // ToLocalTime leaves a Local time unchanged and treats an Unspecified time as UTC, so the
        // shown time depends on the event's DateTimeKind.
        var dateTimeTooltip = $"{Localizer.Text("AutoVPRSPlugin.Reports.DateTime")}:" +
                              $"{Environment.NewLine}" +
                              $"\t{DateTime.ToLocalTime()}";

        var directionTooltip = Environment.NewLine +
                               Localizer.Text("Plugins.Cameras.Analysts.Events.PlateRecognitionDirection") + ":" +
                               Environment.NewLine +
                               "\t" +
                               Direction;

        var laneNumberTooltip = $"{Environment.NewLine}" +
                                $"{Localizer.Text("Plugins.Cameras.Analysts.Events.PlateRecognitionLaneNumber")}:" +
                                $"{Environment.NewLine}" +
                                $"\t{LaneNumber}";

        var countryTooltip = Environment.NewLine +
                                Localizer.Text("Plugins.Cameras.Analysts.Events.PlateRecognitionCountry") + ":" +
                                Environment.NewLine +
                             "\t" +
                                Country;

        // Puts each "name: value" pair on its own line with the value indented. Example: "Speed:
        // 50. Color: red" becomes a newline, "Speed:", newline, tab, "50", newline, "Color:",
        // newline, tab, "red".
        var additionalInfo = (Environment.NewLine + _additionalString)
            .Replace(": ", ":" + Environment.NewLine + "\t")
            .Replace(". ", Environment.NewLine);

        // A single space separates the country block from the additional info, which starts with
        // its own newline.
        return dateTimeTooltip + 
               alarmTooltip + 
               directionTooltip + 
               laneNumberTooltip +
               countryTooltip +
               " " + 
               additionalInfo;
    }
}
