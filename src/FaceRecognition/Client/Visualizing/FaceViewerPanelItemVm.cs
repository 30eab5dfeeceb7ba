/*
 * Panel view model for one face-recognition event, extending FaceViewerItemVm with demographics,
 * temperature alarm, catalog details and a temporary new-event highlight. The constructor takes
 * gender, age and emotion from the event and checks the temperature against the channel settings
 * from IFaceContext. It copies names, groups and confidence from the record when there is one, and
 * starts the face image download. A DispatcherTimer, created disabled, clears IsNewFace two
 * seconds after it is set to true. FaceDatabaseGroupItems must exist before UpdateFaceInfoIfNeeded
 * runs, because GetGroupsInfo adds to it.
 */
using FaceRecognition.Client.Common;
using FaceRecognition.Client.FaceDatabase;
using FaceRecognition.Common;
using FaceRecognition.Events;
using GUISDK;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace FaceRecognition.Client.Visualizing
{
    /// <summary>
    ///     UI модель для отображения события распознывания лица
    /// </summary>
    internal class FaceViewerPanelItemVm : FaceViewerItemVm
    {
        /// <summary>
        /// Caps both the number of FaceDatabaseGroupItems created and the number of names joined
        /// into GroupsStr.
        /// </summary>
        private const int MaxGroupsCountInList = 3;

        /// <summary>
        /// Ticks on the dispatcher that was current in the constructor, so AcceptNewFace runs on
        /// that thread.
        /// </summary>
        private readonly DispatcherTimer _timer;

        public FaceViewerPanelItemVm(FaceDetectedNotifyEvent rawEvent, string channelName, FaceRecord nullableRecord, Guid channelId,
            IFaceContext faceContext, bool isAlarm, double itemHeight)
            : base(rawEvent, channelId, nullableRecord, itemHeight, channelName, faceContext.DatabaseCache)
        {
            this.IsAlarm = isAlarm;

            // A covered face hides the estimates: gender and emotion become Unknown, and Age
            // becomes int.MinValue as a no-value marker instead of a real age.
            Gender = rawEvent.IsFaceCovered ? FaceGender.Unknown : (FaceGender)rawEvent.Gender;
            Age = rawEvent.IsFaceCovered ? int.MinValue : rawEvent.Age;
            Emotion = rawEvent.IsFaceCovered ? FaceEmotion.Unknown : (FaceEmotion)rawEvent.Emotion;

            this.FaceTemperatureDegreesCelsius = rawEvent.TemperatureDegreesCelsius;
            var alarmTemperatureDegreesCelsius = faceContext.GetAlarmTemperatureDegreesCelsiusOrDefault(channelId);
            // The comparison uses >=, so a reading equal to the threshold raises the alarm: with
            // 37.5, a reading of 37.5 alarms and 37.4 does not. A zero reading alarms only if the
            // threshold is zero or below.
            this.IsAlarmTemperature = this.FaceTemperatureDegreesCelsius >= alarmTemperatureDegreesCelsius;
            var detectionEnabledOnChannel = faceContext.IsTemperatureDetectionEnabledOnChannel(channelId);
            // Temperature shows only when the channel has detection enabled and the reading is
            // non-zero. The 0.01 tolerance treats values such as 0.005 as no reading.
            this.TemperatureDetectionEnabled =
                Math.Abs(this.FaceTemperatureDegreesCelsius) > 0.01 &&
                detectionEnabledOnChannel;

            FaceDatabaseGroupItems = new ObservableCollection<FaceDatabaseGroupItemVm>();

            // Must run after the collection above is created, because GetGroupsInfo adds items to
            // it.
            UpdateFaceInfoIfNeeded(nullableRecord);

            this.IsEditCatalogDisabled = !faceContext.PluginToolSet.CanAccessEditingAnalystPluginsInClient;

            // The download call is not awaited, so the constructor returns before the image is
            // available.
            this.PhotoFaceItemVm.DownloadFaceImageAsync();

            // The timer is created idle with a two-second interval; only the IsNewFace setter
            // starts it.
            _timer = new DispatcherTimer(TimeSpan.FromSeconds(2), Gardalor.SDKCommon.DefaultPluginDispatcherPriority, AcceptNewFace, Dispatcher.CurrentDispatcher)
            {
                IsEnabled = false
            };
        }

        /// <summary>
        /// Признак показа информации доп поля
        /// </summary>
        public bool ShowAdditionalInfo
        {
            get => NotifyPropertyGet(() => this.ShowAdditionalInfo);
            set => NotifyPropertySet(() => this.ShowAdditionalInfo, value);
        }

        /// <summary>
        /// Признак нового события
        /// </summary>
        public bool IsNewFace
        {
            get => NotifyPropertyGet(() => IsNewFace);
            set
            {
                NotifyPropertySet(() => IsNewFace, value);
                // Only a true value starts the timer. Setting false while it runs leaves it
                // running, and its tick then sets false again.
                if (this.IsNewFace)
                {
                    _timer.Start();
                }
            }
        }

        public FacePanelAdditionalInfoTypes FacePanelAdditionalInfoTypes
        {
            get => NotifyPropertyGet(() => this.FacePanelAdditionalInfoTypes);
            set => NotifyPropertySet(() => this.FacePanelAdditionalInfoTypes, value);
        }

        /// <summary>
        /// Дата и время события
        /// </summary>
        public string DateTimeInfo => GetDateTimeInfo();

        /// <summary>
        /// Кисточка групп лица
        /// </summary>
        public DrawingBrush GroupsBrush
        {
            get => NotifyPropertyGet(() => GroupsBrush);
            set => NotifyPropertySet(() => GroupsBrush, value);
        }

        /// <summary>
        /// Признак отключения редактирования каталога
        /// </summary>
        public bool IsEditCatalogDisabled
        {
            get => NotifyPropertyGet(() => this.IsEditCatalogDisabled);
            set => NotifyPropertySet(() => this.IsEditCatalogDisabled, value);
        }

        /// <summary>
        /// Группы Лица
        /// </summary>
        public string GroupsStr
        {
            get => NotifyPropertyGet(() => this.GroupsStr);
            set => NotifyPropertySet(() => this.GroupsStr, value);
        }

        /// <summary>
        /// Уровень доверия
        /// </summary>
        public int Confidence
        {
            get => NotifyPropertyGet(() => this.Confidence);
            set => NotifyPropertySet(() => this.Confidence, value);
        }

        /// <summary>
        /// Возраст лица
        /// </summary>
        public int Age
        {
            get => NotifyPropertyGet(() => Age);
            set => NotifyPropertySet(() => Age, value);
        }

        /// <summary>
        /// Пол лица
        /// </summary>
        public FaceGender Gender
        {
            get => NotifyPropertyGet(() => Gender);
            set => NotifyPropertySet(() => Gender, value);
        }

        /// <summary>
        /// Эмоция лица
        /// </summary>
        public FaceEmotion Emotion
        {
            get => NotifyPropertyGet(() => Emotion);
            set => NotifyPropertySet(() => Emotion, value);
        }

        public bool TemperatureDetectionEnabled
        {
            get => NotifyPropertyGet(() => TemperatureDetectionEnabled);
            set => NotifyPropertySet(() => this.TemperatureDetectionEnabled, value);
        }

        /// <summary>
        /// Признак превышения температуры
        /// </summary>
        public bool IsAlarmTemperature
        {
            get => NotifyPropertyGet(() => IsAlarmTemperature);
            set => NotifyPropertySet(() => IsAlarmTemperature, value);
        }

        /// <summary>
        /// Температура
        /// </summary>
        public double FaceTemperatureDegreesCelsius
        {
            get => NotifyPropertyGet(() => FaceTemperatureDegreesCelsius);
            private set => NotifyPropertySet(() => FaceTemperatureDegreesCelsius, value);
        }

        /// <summary>
        /// Stops the timer before clearing the flag, so it fires once for each highlight. Because
        /// the value is false, this assignment does not restart the timer.
        /// </summary>
        private void AcceptNewFace(object o, EventArgs e)
        {
            _timer.Stop();
            IsNewFace = false;
        }

        /// <summary>
        /// Adds one group item for each group until the collection holds MaxGroupsCountInList
        /// items, and joins the same names with ", ". The limit counts the collection, not the
        /// loop, so any items already in it would reduce how many are added. For example, groups A,
        /// B, C and D give "A, B, C" and three items.
        /// </summary>
        private string GetGroupsInfo()
        {
            var result = string.Empty;
            foreach (var group in _databaseFaceGroups)
            {
                if (FaceDatabaseGroupItems.Count >= MaxGroupsCountInList)
                {
                    break;
                }

                // Each group's integer color becomes a solid brush for its list item.
                var brush = new SolidColorBrush(BrushColorIntConverterHelper.GetColorFromInt(group.Color));
                var faceGroup = new FaceDatabaseGroupItemVm(group.Name, brush);
                FaceDatabaseGroupItems.Add(faceGroup);

                if (!string.IsNullOrEmpty(result))
                {
                    result += ", ";
                }

                result += group.Name;
            }

            return result;
        }

        /// <summary>
        /// Builds two lines: the long time in the current culture, then "today " or "yesterday "
        /// when the local date matches, then the day and abbreviated month as dd MMM with a period.
        /// It compares against DateTime.Now on each read, and the property is not change-notified.
        /// </summary>
        private string GetDateTimeInfo()
        {
            var additionalText = "{0}\n";

            var result = string.Format(additionalText, DateTimeLocal.ToLongTimeString());

            if (DateTimeLocal.Date == DateTime.Now.Date)
            {
                result += string.Format("{0} ", Localization.Strings.GUI.Presets.Today.ToLower());
            }

            // The two date checks cannot both match, so at most one word is added.
            if (DateTimeLocal.Date == DateTime.Now.AddDays(-1).Date)
            {
                result += string.Format("{0} ", Localization.Strings.GUI.Presets.Yesterday.ToLower());
            }
            result += string.Format("{0}.", DateTimeLocal.ToString("dd MMM"));

            return result;
        }

        private void UpdateFaceInfoIfNeeded(FaceRecord nullableRecord)
        {
            // With no record, names, groups, GroupsBrush, Confidence and DatabaseFaceId stay
            // unset, and FaceDatabaseGroupItems stays empty.
            if (nullableRecord == null)
            {
                return;
            }
            // One color for each group of the record, combined into a single brush that shows all
            // groups.
            var groupsColors = nullableRecord.Groups.Select(group => group.Color.GetColorFromInt()).ToList();
            GroupsBrush = groupsColors.GetBrushFromColor();

            // Assigned before GetGroupsInfo, which iterates this list and would otherwise meet
            // null.
            this._databaseFaceGroups = nullableRecord.Groups;
            GroupsStr = GetGroupsInfo();
            FirstName = nullableRecord.FirstName;
            Patronymic = nullableRecord.Patronymic;
            LastName = nullableRecord.LastName;
            AdditionalInfo = nullableRecord.AdditionalInfo;
            try
            {
                // Similarity is scaled to a percentage and floored. Results outside 0 to 100
                // become 0, and exactly 100 is shown as 99: 0.876 gives 87, 1.0 gives 99, and 1.2
                // gives 0.
                Confidence = (int)Math.Floor(Event.Similarity * 100);

                if (Confidence > 100 || Confidence < 0)
                {
                    Confidence = 0;
                }

                if (Confidence == 100)
                {
                    Confidence = 99;
                }
            }
            catch (FormatException ex)
            {
                LogManager.LogException(ex, "Ошибка формата данных");
            }

            // Gives the photo view model the id of the matched database record.
            this.PhotoFaceItemVm.DatabaseFaceId = nullableRecord.Id;
        }
    }
}
