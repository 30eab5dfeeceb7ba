/*
 * View model for one row of the car report, built from a plate-recognized event, its channel, an
 * optional car database record and the plugin tool set. The constructor fills every display
 * property once; the properties store their values through BaseViewModel's
 * NotifyPropertyGet/NotifyPropertySet. TooltipText assembles a localized multi-line summary from
 * those values on each read. Equals identifies a row by event time and channel, while CompareTo
 * orders rows by local time and then by plate text.
 */
using System;
using System.Linq;
using GUISDK.Helpers;
using System.Windows.Input;
using GUISDK;
using System.Windows.Media;
using Gardalor;
using PlateRecognition.Client;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;
using static PlateRecognition.Common.LocalizationManager;
using AutoVPRSPlugin;
using Localization.Strings;

namespace PlateRecognition.Client.Report
{
    internal class CarReportRecordVm : BaseViewModel, IScrollableListViewItem, IComparable
    {
        /// <summary>
        /// Converted from the stored time on every read; used by the tooltip and by CompareTo.
        /// </summary>
        public DateTime DateTimeLocal
        {
            get { return DateTime.ToLocalTime();}
        }

        /// <summary>
        /// Get-only and set from the event in the constructor; together with ChannelId it is a
        /// row's identity in Equals.
        /// </summary>
        public DateTime DateTime { get; }
        public Guid ChannelId
        {
            get { return NotifyPropertyGet(() => ChannelId); }
            set { NotifyPropertySet(() => ChannelId, value); }
        }

        /// <summary>
        /// Raw plate text, passed to the database commands and used as the CompareTo tie-breaker.
        /// </summary>
        public string PlateStr
        {
            get { return NotifyPropertyGet(() => PlateStr); }
            set { NotifyPropertySet(() => PlateStr, value); }
        }

        /// <summary>
        /// Plate text formatted according to the event's plate text format, for display.
        /// </summary>
        public string PlateStrWithSpaces
        {
            get { return NotifyPropertyGet(() => PlateStrWithSpaces); }
            set { NotifyPropertySet(() => PlateStrWithSpaces, value); }
        }

        /// <summary>
        /// Stays null when the constructor received no car database record.
        /// </summary>
        public DrawingBrush GroupsBrush
        {
            get { return NotifyPropertyGet(() => GroupsBrush); }
            set { NotifyPropertySet(() => GroupsBrush, value); }
        }

        /// <summary>
        /// True exactly when the constructor received a non-null record.
        /// </summary>
        public bool HasInCarDatabase
        {
            get { return NotifyPropertyGet(() => HasInCarDatabase); }
            set { NotifyPropertySet(() => HasInCarDatabase, value); }
        }

        public bool IsEditCatalogDisabled
        {
            get { return NotifyPropertyGet(() => IsEditCatalogDisabled); }
            set { NotifyPropertySet(() => IsEditCatalogDisabled, value); }
        }

        /// <summary>
        /// Integer direction code; the tooltip turns it into text through CarUtils.GetDirectionStr.
        /// </summary>
        public int Direction
        {
            get { return NotifyPropertyGet(() => Direction); }
            set { NotifyPropertySet(() => Direction, value); }
        }

        public string CarModel
        {
            get { return NotifyPropertyGet(() => CarModel); }
            set { NotifyPropertySet(() => CarModel, value); }
        }

        public string CarColor
        {
            get { return NotifyPropertyGet(() => CarColor); }
            set { NotifyPropertySet(() => CarColor, value); }
        }

        public string AdditionalInfo
        {
            get { return NotifyPropertyGet(() => AdditionalInfo); }
            set { NotifyPropertySet(() => AdditionalInfo, value); }
        }

        public string CarOwner
        {
            get { return NotifyPropertyGet(() => CarOwner); }
            set { NotifyPropertySet(() => CarOwner, value); }
        }

        public string GroupsStr
        {
            get { return NotifyPropertyGet(() => GroupsStr); }
            set { NotifyPropertySet(() => GroupsStr, value); }
        }

        public string ChannelName
        {
            get { return NotifyPropertyGet(() => ChannelName); }
            set { NotifyPropertySet(() => ChannelName, value); }
        }

        public ICommand DoubleClickCommand
        {
            get { return NotifyPropertyGet(() => DoubleClickCommand); }
            set { NotifyPropertySet(() => DoubleClickCommand, value); }
        }

        public bool IsAlarm
        {
            get { return NotifyPropertyGet(() => IsAlarm); }
            set { NotifyPropertySet(() => IsAlarm, value); }
        }

        public bool IsRecognized
        {
            get { return NotifyPropertyGet(() => IsRecognized); }
            set { NotifyPropertySet(() => IsRecognized, value); }
        }

        /// <summary>
        /// Rebuilt from the current property values on each get. The date and direction lines
        /// always appear; the alarm line appears only when IsAlarm is set, and the owner, groups,
        /// model, color and additional-info lines only when non-empty. For example, an alarm record
        /// with just an owner yields date, alarm, name and direction lines.
        /// </summary>
        public string TooltipText
        {
            get
            {
                var result = string.Format("{0}:\n\t{1}",Localization.Strings.AutoVPRSPlugin.Reports.DateTime,DateTimeLocal);
                if (IsAlarm)
                    result += string.Format("\n{0}",Localization.Strings.AutoVPRSPlugin.Reports.AlarmTooltip);
                if (!string.IsNullOrEmpty(CarOwner))
                    result += string.Format("\n{0}:\n\t{1}",Localization.Strings.AutoVPRSPlugin.Reports.FullName, CarOwner);
                if (!string.IsNullOrEmpty(GroupsStr))
                    result += string.Format("\n{0}:\n\t{1}",Localization.Strings.AutoVPRSPlugin.Reports.Groups, GroupsStr );
                if (!string.IsNullOrEmpty(CarModel))
                    result += string.Format("\n{0}:\n\t{1}", Localization.Strings.AutoVPRSPlugin.Reports.Model, CarModel);
                if (!string.IsNullOrEmpty(CarColor))
                    result += string.Format("\n{0}:\n\t{1}", Localization.Strings.AutoVPRSPlugin.Reports.Color, CarColor );
                if (!string.IsNullOrEmpty(AdditionalInfo))
                    result += string.Format("\n{0}:\n\t{1}", Localization.Strings.AutoVPRSPlugin.Reports.AdditionalINfo, AdditionalInfo);
                result += string.Format("\n{0}:\n\t{1}",Localization.Strings.AutoVPRSPlugin.Reports.Direction, CarUtils.GetDirectionStr(Direction));
                
                return result;
            }
            set { NotifyPropertySet(() => TooltipText, value); }
        }

        /// <summary>
        /// nullableRecord is null for plates not in the car database; GroupsBrush and the model,
        /// color, info, owner and groups strings then keep their defaults.
        /// </summary>
        public CarReportRecordVm(PlateRecognizedEvent ev, Guid channelId, CarRecord nullableRecord, IPluginClientToolSet pluginToolSet, bool isAlarm)
        {
            IsAlarm = isAlarm;

            DateTime = ev.EventTime;
            HasInCarDatabase = (nullableRecord != null);
            // Inverse of the tool set's editing permission, read once at construction.
            IsEditCatalogDisabled = !pluginToolSet.CanAccessEditingAnalystPluginsInClient;

            ChannelId = channelId;

            var eventId = new Guid("C9D6D086-C965-4CF8-AEF6-85B3894E3A4A");

            string eventNameStr;
            string channelNameStr;
            var converter = pluginToolSet.ToStringConverter;
            converter.TryConvertToEventName(eventId, out eventNameStr);
            converter.TryConvertToChannelName(channelId, out channelNameStr);

            if (nullableRecord != null)
            {
                // Each group's integer color becomes a Color, and all of them are combined into
                // one brush.
                var colors = nullableRecord.Groups.Select(group => BrushColorIntConverterHelper.GetColorFromInt(group.Color)).ToList();
                GroupsBrush = BrushColorIntConverterHelper.GetBrushFromColor(colors);
                CarModel = nullableRecord.CarModel;
                CarColor = nullableRecord.CarColor;
                AdditionalInfo = nullableRecord.AdditionalInfo;
                // Order is second, first, third name, separated by spaces; a missing third name
                // still leaves its space, so "Smith", "John" and null give "Smith John ".
                CarOwner = string.Format("{0} {1} {2}", nullableRecord.CarOwnerSecondName, nullableRecord.CarOwnerFirstName, nullableRecord.CarOwnerThirdName);
                var groupsStr = string.Empty;
                // Joins the names with ", ": groups A and B give "A, B", and no groups give an
                // empty string.
                foreach (var group in nullableRecord.Groups)
                {
                    if (!string.IsNullOrEmpty(groupsStr))
                        groupsStr += ", ";
                    groupsStr += group.Name;
                }
                GroupsStr = groupsStr;
            }

            var plateTextFormat = ev.PlateTextFormat;
            var platestrwithspaces = PlateNumberHelper.GetFormattedPlateString(ev.PlateText, plateTextFormat);

            PlateStrWithSpaces = platestrwithspaces;
            PlateStr = ev.PlateText;
            // True unless the event is flagged as an unrecognized plate.
            IsRecognized = !ev.IsUnrecognizedPlateEvent;
            Direction = ev.Direction;

            ChannelName = channelNameStr;
        }

        /// <summary>
        /// Plate text is not compared; any other item type is never equal.
        /// </summary>
        public bool Equals(IScrollableListViewItem newScrollableListViewItem)
        {
            var newItem = newScrollableListViewItem as CarReportRecordVm;
            if (newItem == null)
                return false;

            return (DateTime.Equals(newItem.DateTime) && (ChannelId.Equals(newItem.ChannelId)));
        }

        /// <summary>
        /// Sorts by local time; ties are broken by ordinal plate comparison, so at equal times
        /// "A123" precedes "B456". Anything that is not an IScrollableListViewItem returns -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            var item = obj as IScrollableListViewItem;
            if (item == null)
                return -1;

            var result = DateTimeLocal.CompareTo(item.DateTimeLocal);
            return result == 0 ? string.Compare(PlateStr, (item as CarReportRecordVm).PlateStr, StringComparison.Ordinal) : result;
        }
    }
}
