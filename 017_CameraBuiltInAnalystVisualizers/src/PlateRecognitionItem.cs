/*
 * Turns one camera plate-recognition event into a bindable list item. The constructor copies the
 * plate text, time, direction, lane, country and an additional string from the event, and converts
 * image bytes to a bitmap when there are any. Most properties keep their values through the base
 * class's NotifyPropertyGet and NotifyPropertySet, so change notification comes from there. The
 * event time and the additional string are kept in readonly fields. TooltipText puts localized
 * labels and these values together into a multi-line tooltip.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Basic.Device.Analysts.Events;
using GUISDK;
using GUISDK.Helpers;

[SuppressMessage("ReSharper", "InconsistentNaming")]
internal class PlateRecognitionItem : BaseViewModel
{
    /// <summary>
    /// Used only when building the tooltip.
    /// </summary>
    private readonly string _additionalString;
    private readonly DateTime _dateTime;
    public PlateRecognitionItem(CameraBuiltInPlateRecognitionEvent plate, Guid cameraGuid, bool isAlarm)
    {
        IsAlarm = isAlarm;

        // The time is fixed at construction, so the DateTime property returns it without
        // notification.
        _dateTime = plate.EventTime;

        ChannelId = cameraGuid;


        var name = plate.PlateText;

        var image = plate.PlateImage;

        // PlateStrWithSpaces and PlateStr both receive the same PlateText.
        PlateStrWithSpaces = name;

        // A null or empty byte array leaves PlateImage unassigned.
        if (image != null && image.Length > 0)
            PlateImage = ImageHelper.ToBitmapImage(image);


        PlateStr  = plate.PlateText;

        Direction = plate.GetLocalizedDirection();

        LaneNumber = plate.LaneNumber;

        Country = plate.GetLocalizedCountry();

        _additionalString = plate.GetAdditionalString();
    }

    public DateTime DateTime
    {
        get { return _dateTime; }
    }

    /// <summary>
    /// No code in this class assigns these display and layout properties; they are set from
    /// outside.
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

    public String Direction
    {
        get { return NotifyPropertyGet(() => Direction); }
        set { NotifyPropertySet(() => Direction, value); }
    }

    public Int32 LaneNumber
    {
        get { return NotifyPropertyGet(() => LaneNumber); }
        set { NotifyPropertySet(() => LaneNumber, value); }
    }

    public String Country
    {
        get { return NotifyPropertyGet(() => Country); }
        set { NotifyPropertySet(() => Country, value); }
    }


    public bool IsAlarm
    {
        get { return NotifyPropertyGet(() => IsAlarm); }
        set { NotifyPropertySet(() => IsAlarm, value); }
    }

    public string TooltipText
    {
        get
        {
            // Each read rebuilds the text from the current properties, as "label:" lines followed
            // by tab-indented values; the alarm line comes right after the time only when IsAlarm
            // is true.
            string alarmStr = String.Empty;
            if (IsAlarm) alarmStr = String.Format("{0}{1}",Environment.NewLine,Localizer.GetString("AutoVPRSPlugin.Reports.AlarmTooltip"));
            // ToLocalTime converts a UTC or unspecified-kind time and leaves a local one
            // unchanged.
            var tooltipResult  = String.Format("{0}:{1}\t{2}", Localizer.GetString("AutoVPRSPlugin.Reports.DateTime"), Environment.NewLine, DateTime.ToLocalTime());
            var directionStr =  String.Format("{0}{1}:{2}\t{3}", Environment.NewLine, Localizer.GetString("Plugins.Cameras.Analysts.Events.PlateRecognitionDirection"),Environment.NewLine, Direction);
            var laneStr =       String.Format("{0}{1}:{2}\t{3}", Environment.NewLine, Localizer.GetString("Plugins.Cameras.Analysts.Events.PlateRecognitionLaneNumber"), Environment.NewLine, LaneNumber);
            var countryStr =    String.Format("{0}{1}:{2}\t{3}", Environment.NewLine, Localizer.GetString("Plugins.Cameras.Analysts.Events.PlateRecognitionCountry"), Environment.NewLine, Country);
            // The additional text is split onto lines, so "Speed: 60. Color: red" becomes newline,
            // "Speed:", newline, tab "60", newline, "Color:", newline, tab "red".
            var additionalStr = String.Format("{0}{1}", Environment.NewLine, _additionalString).Replace(": ", String.Format(":{0}\t", Environment.NewLine)).Replace(". ",Environment.NewLine);
            return String.Format("{0}{1}{2}{3}{4} {5}", tooltipResult, alarmStr, directionStr, laneStr, countryStr, additionalStr);
        }
        set { NotifyPropertySet(() => TooltipText, value); }
    }
}
