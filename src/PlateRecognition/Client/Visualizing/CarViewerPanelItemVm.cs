/*
 * Holds one plate-recognition event as a row of the live event panel, with display text built from
 * the event and an optional car database record. The constructor copies the event time, plate,
 * direction and recognition flag, formats the plate through PlateNumberHelper, and fills owner,
 * groups, colour, model and the group brush only when a record was found. Setting
 * CarPanelAdditionalInfoType picks which of these fields fill VisibleTableInfo, and the tooltip is
 * assembled from the same fields on demand. Equals and CompareTo let a list match items by time
 * and channel and order them newest first.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using GUISDK.Helpers;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.Report;
using PlateRecognition.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace PlateRecognition.Client.Visualizing
{
    /// <summary>
    /// Класс, описывающий модель представлния для события распознавания автомобильного
    /// номера в журнале событий видеосистемы
    /// </summary>
    internal class CarViewerPanelItemVm : BaseViewModel
    {
        #region Свойства, поля, конструкторы

        /// <summary>
        /// The tooltip, the time column text and CompareTo all use this local value of the event
        /// time.
        /// </summary>
        public DateTime DateTimeLocal { get { return this.DateTime.ToLocalTime(); } }

        /// <summary>
        /// Дата-время записи
        /// </summary>
        public DateTime DateTime { get; private set; }

        public bool ShowAdditionalInfo
        {
            get { return NotifyPropertyGet(() => this.ShowAdditionalInfo); }
            set { NotifyPropertySet(() => this.ShowAdditionalInfo, value); }
        }

        public double AdditionalInfoWidth
        {
            get { return NotifyPropertyGet(() => this.AdditionalInfoWidth); }
            set { NotifyPropertySet(() => this.AdditionalInfoWidth, value); }
        }

        /// <summary>
        /// Ширина одного "итема"
        /// </summary>
        public double ItemWidth
        {
            get { return NotifyPropertyGet(() => ItemWidth); }
            set { NotifyPropertySet(() => ItemWidth, value); }
        }

        /// <summary>
        /// Высота одного "итема"
        /// </summary>
        public double ItemHeight
        {
            get { return NotifyPropertyGet(() => ItemHeight); }
            set { NotifyPropertySet(() => ItemHeight, value); }
        }

        /// <summary>
        /// Метод, задающий, "видимую" инфу в таблице
        /// </summary>
        public CarPanelAdditionalInfoTypes CarPanelAdditionalInfoType
        {
            // Write-only: each assignment rebuilds VisibleTableInfo from the current fields, so it
            // must be set again after those fields change; a value outside the three cases leaves
            // VisibleTableInfo as it was.
            set
            {
                string addInfo = string.Empty;
                switch (value)
                {
                    // Non-empty parts are joined with ", ", e.g. empty additional info, colour
                    // "red" and model "sedan" give "red, sedan"; with all three empty the text
                    // becomes empty.
                    case CarPanelAdditionalInfoTypes.AdditionalInfo:
                        addInfo += this.AdditionalInfo;
                        if (!string.IsNullOrEmpty(this.CarColor))
                        {
                            if (!string.IsNullOrEmpty(addInfo)) addInfo += ", ";
                            addInfo += this.CarColor;
                        }

                        if (!string.IsNullOrEmpty(this.CarModel))
                        {
                            if (!string.IsNullOrEmpty(addInfo)) addInfo += ", ";
                            addInfo += this.CarModel;
                        }
                        this.VisibleTableInfo = addInfo;
                        break;
                    case CarPanelAdditionalInfoTypes.TimeAndDirectionInfo:
                        // Long-time pattern of the local time followed by the direction text, e.g.
                        // "14:05:30, " plus what CarUtils returns for Direction.
                        addInfo += $"{this.DateTimeLocal.ToString("T")}, ";
                        addInfo += $"{CarUtils.GetDirectionStr(this.Direction)}";
                        this.VisibleTableInfo = addInfo;
                        break;
                    case CarPanelAdditionalInfoTypes.OwnerInfo:
                        addInfo += this.CarOwner;
                        this.VisibleTableInfo = addInfo;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Bound text for the extra column; it is written only through CarPanelAdditionalInfoType.
        /// </summary>
        public string VisibleTableInfo
        {
            get { return NotifyPropertyGet(() => this.VisibleTableInfo); }
            set { NotifyPropertySet(() => this.VisibleTableInfo, value); }
        }

        /// <summary>
        /// Id камеры
        /// </summary>
        public Guid ChannelId
        {
            get { return NotifyPropertyGet(() => this.ChannelId); }
            set { NotifyPropertySet(() => this.ChannelId, value); }
        }

        /// <summary>
        /// Госномер
        /// </summary>
        public string PlateStr
        {
                get { return NotifyPropertyGet(() => this.PlateStr); }
                set { NotifyPropertySet(() => this.PlateStr, value); }
        }

        /// <summary>
        /// Госномер c пробелами
        /// </summary>
        public string PlateStrWithSpaces
        {
            get { return NotifyPropertyGet(() => this.PlateStrWithSpaces); }
            set { NotifyPropertySet(() => this.PlateStrWithSpaces, value); }
        }

        /// <summary>
        /// Кисть по цвету группы
        /// </summary>
        public DrawingBrush GroupsBrush
        {
            get { return NotifyPropertyGet(() => this.GroupsBrush); }
            set { NotifyPropertySet(() => this.GroupsBrush, value); }
        }

        /// <summary>
        /// Содержится ли автомобильный номер в базе данных
        /// </summary>
        public bool HasInCarDatabase
        {
            get { return NotifyPropertyGet(() => this.HasInCarDatabase); }
            set { NotifyPropertySet(() => this.HasInCarDatabase, value); }
        }

        public bool IsEditCatalogDisabled
        {
            get { return NotifyPropertyGet(() => this.IsEditCatalogDisabled); }
            set { NotifyPropertySet(() => this.IsEditCatalogDisabled, value); }
        }

        /// <summary>
        /// Направление движения
        /// </summary>
        public int Direction
        {
            get { return NotifyPropertyGet(() => this.Direction); }
            set { NotifyPropertySet(() => this.Direction, value); }
        }

        /// <summary>
        /// Модель автомобиля
        /// </summary>
        public string CarModel
        {
            get { return NotifyPropertyGet(() => this.CarModel); }
            set { NotifyPropertySet(() => this.CarModel, value); }
        }

        /// <summary>
        /// Цвет автомобиля
        /// </summary>
        public string CarColor
        {
            get { return NotifyPropertyGet(() => this.CarColor); }
            set { NotifyPropertySet(() => this.CarColor, value); }
        }

        /// <summary>
        /// Доп инф
        /// </summary>
        public string AdditionalInfo
        {
            get { return NotifyPropertyGet(() => this.AdditionalInfo); }
            set { NotifyPropertySet(() => this.AdditionalInfo, value); }
        }

        /// <summary>
        /// Ф.И.О. владельца ТС
        /// </summary>
        public string CarOwner
        {
            get { return NotifyPropertyGet(() => this.CarOwner); }
            set { NotifyPropertySet(() => this.CarOwner, value); }
        }

        /// <summary>
        /// Группы
        /// </summary>
        public string GroupsStr
        {
            get { return NotifyPropertyGet(() => this.GroupsStr); }
            set { NotifyPropertySet(() => this.GroupsStr, value); }
        }

        /// <summary>
        /// Название камеры
        /// </summary>
        public string ChannelName
        {
            get { return NotifyPropertyGet(() => this.ChannelName); }
            set { NotifyPropertySet(() => this.ChannelName, value); }
        }

        /// <summary>
        /// Распознана ли комбинация, иначе "..." - последовательность
        /// </summary>
        public bool IsRecognized { get; }

        /// <summary>
        /// Сигнализирующий об алярме (совпадение с номерами из группы)
        /// </summary>
        public bool IsAlarm
        {
            get { return NotifyPropertyGet(() => this.IsAlarm); }
            set { NotifyPropertySet(() => this.IsAlarm, value); }
        }

        /// <summary>
        /// The getter always rebuilds the text from the current fields and ignores the stored
        /// value; setting it only raises the change notification so bindings read the getter again.
        /// </summary>
        public string TooltipText
        {
            get { return GetTooltipTStr(); }
            set { NotifyPropertySet(() => this.TooltipText, value); }
        }

        #endregion

        #region Методы

        /// <summary>
        /// A null record means the plate is not in the car database; isAlarm comes from the caller
        /// and is stored as given.
        /// </summary>
        public CarViewerPanelItemVm(AutoVPRSPlugin.PlateRecognizedEvent ev, Guid channelId, CarRecord nullableRecord, IPluginClientToolSet pluginToolSet, bool isAlarm)
        {
            this.IsAlarm = isAlarm;
            DateTime = ev.EventTime;
            this.HasInCarDatabase = nullableRecord != null;
            // Editing is disabled when the tool set reports no access to editing analyst plugins
            // in the client.
            this.IsEditCatalogDisabled = !pluginToolSet.CanAccessEditingAnalystPluginsInClient;
            this.ChannelId = channelId;

            // Same value as PluginDefinition.PlateEventId; the channel name looked up below ends
            // up in ChannelName at the end of the constructor.
            Guid plateEventId = new Guid("C9D6D086-C965-4CF8-AEF6-85B3894E3A4A");
            IToStringConverter toStringConverter = pluginToolSet.ToStringConverter;
            string eventName;
            toStringConverter.TryConvertToEventName(plateEventId, out eventName);

            string channelName;
            toStringConverter.TryConvertToChannelName(channelId, out channelName);

            //Удалось найти автомобиль
            if (nullableRecord != null)
            {
                // One colour per group, in the record's group order, combined into a single brush;
                // without a record an empty colour list is passed instead.
                var groupsColor = nullableRecord.Groups
                    .Select(group => BrushColorIntConverterHelper.GetColorFromInt(group.Color)).ToList();
                this.GroupsBrush = BrushColorIntConverterHelper.GetBrushFromColor(groupsColor);
                // Model, colour and additional info are copied as they are; the owner name that
                // follows is surname, first name and third name separated by single spaces, so it
                // holds at least two spaces even when all parts are empty.
                this.CarModel = nullableRecord.CarModel;
                this.CarColor = nullableRecord.CarColor;
                this.AdditionalInfo = nullableRecord.AdditionalInfo;

                //Фио
                this.CarOwner = $"{nullableRecord.CarOwnerSecondName} {nullableRecord.CarOwnerFirstName} {nullableRecord.CarOwnerThirdName}";

                //группы
                string groups = string.Empty;
                // Group names are joined with ", ", e.g. groups "Staff" and "Guests" give "Staff,
                // Guests"; a record with no groups leaves GroupsStr empty.
                foreach (var car in nullableRecord.Groups)
                {
                    if (!string.IsNullOrEmpty(groups)) groups += ", ";
                    groups += car.Name;
                }
                GroupsStr = groups;
            }
            else//Иначе кисть без цветов групп
            {
                this.GroupsBrush = BrushColorIntConverterHelper.GetBrushFromColor(new List<System.Windows.Media.Color>());
            }

            // Inserts spaces between digit and letter runs, e.g. "05CPOH04798" can become "05 CPOH
            // 04798"; an empty format, or one whose unified length differs from the plate, returns
            // the raw text. PlateStr keeps the raw text used for sorting.
            var plateStr = PlateNumberHelper.GetFormattedPlateString(ev.PlateText, ev.PlateTextFormat);
            this.PlateStrWithSpaces = plateStr;
            this.PlateStr = ev.PlateText;

            this.Direction = ev.Direction;

            // False for events flagged as unrecognized plates.
            this.IsRecognized = !ev.IsUnrecognizedPlateEvent;
            this.ChannelName = channelName;
        }

        /// <summary>
        /// Задать ToolTip
        /// </summary>
        public void SetToolTip()
        {
            // Reassigning raises the notification so a bound tooltip re-reads freshly built text.
            TooltipText = GetTooltipTStr();
        }

        #region Функции

        /// <summary>
        /// Matches only when the other item is a CarReportRecordVm with the same event time and
        /// channel; plates are not compared.
        /// </summary>
        public bool Equals(GUISDK.IScrollableListViewItem newScrollableListViewItem)
        {
            var newCarItem = newScrollableListViewItem as CarReportRecordVm;
            return newCarItem != null &&
                   this.DateTime == newCarItem.DateTime &&
                   this.ChannelId == newCarItem.ChannelId;
        }

        /// <summary>
        /// Orders newest first by negating the time comparison, e.g. an item at 10:00 against one
        /// at 09:00 returns -1 and sorts ahead; equal times fall back to reverse ordinal plate
        /// order, and an object that is not a list item returns -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            var recDesc = obj as GUISDK.IScrollableListViewItem;
            if (recDesc == null) return -1;
            int time = (-this.DateTimeLocal.CompareTo(recDesc.DateTimeLocal));
            if (time != 0) return time;
            return -string.Compare(this.PlateStr, (recDesc as CarReportRecordVm).PlateStr, StringComparison.Ordinal); //если записи одновременно то сравниваем по гос номерам
        }

        /// <summary>
        /// Date and direction always appear; alarm, owner, groups, model, colour and additional
        /// info lines are added in that order only when set, each value on a tab-indented line
        /// under its label.
        /// </summary>
        private string GetTooltipTStr()
        {
            string tooltip = $"{Localization.Strings.AutoVPRSPlugin.Reports.DateTime}:\n\t{this.DateTimeLocal}";
            if (this.IsAlarm)
            {
                tooltip += $"\n{Localization.Strings.AutoVPRSPlugin.Reports.AlarmTooltip}";
            }
           
            // For a found record CarOwner is never empty because of its separating spaces, so this
            // line appears for every known car.
            if (!string.IsNullOrEmpty(this.CarOwner))
            {
                tooltip += $"\n{Localization.Strings.AutoVPRSPlugin.Reports.FullName}:\n\t{this.CarOwner}";
            }

            if (!string.IsNullOrEmpty(this.GroupsStr))
            {
                tooltip += $"\n{Localization.Strings.AutoVPRSPlugin.Reports.Groups}:\n\t{this.GroupsStr}";
            }

            if (!string.IsNullOrEmpty(this.CarModel))
            {
                tooltip += $"\n{Localization.Strings.AutoVPRSPlugin.Reports.Model}:\n\t{this.CarModel}";
            }

            if (!string.IsNullOrEmpty(this.CarColor))
            {
                tooltip += $"\n{Localization.Strings.AutoVPRSPlugin.Reports.Color}:\n\t{this.CarColor}";
            }

            if (!string.IsNullOrEmpty(this.AdditionalInfo))
            {
                tooltip += $"\n{Localization.Strings.AutoVPRSPlugin.Reports.AdditionalINfo}:\n\t{this.AdditionalInfo}";
            }

            tooltip += $"\n{Localization.Strings.AutoVPRSPlugin.Reports.Direction}:\n\t{CarUtils.GetDirectionStr(this.Direction)}";
            return tooltip;
        }
        #endregion
        #endregion
    }
}
