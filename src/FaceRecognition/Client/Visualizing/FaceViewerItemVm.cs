/*
 * Base view model for one face-detection event in an event list. The constructor copies the
 * event's id, time and temperature, and the channel id and name, into properties. It builds a
 * PhotoFaceItemVm for the face image and marks the item as in-catalog when a record is passed.
 * Person names, groups and IsAlarm stay unset here; FaceViewerPanelItemVm fills them, including
 * the protected group list that GroupsString reads.
 */
using FaceRecognition.Client.Common;
using FaceRecognition.Client.FaceDatabase;
using FaceRecognition.Common;
using FaceRecognition.Events;
using GUISDK;
using GUISDK.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace FaceRecognition.Client.Visualizing
{
    /// <summary>
    /// Элемент списка событий распознавания лиц
    /// </summary>
    internal class FaceViewerItemVm : BaseViewModel
    {
        /// <summary>
        /// Null until a derived class assigns it; while it is null or empty, GroupsString returns
        /// an empty string.
        /// </summary>
        protected List<FaceRecognition.Common.FaceGroup> _databaseFaceGroups;

        /// <summary>
        /// nullableRecord may be null. Here only whether it is null matters, which sets
        /// HasInCatalog; the record's contents are not read.
        /// </summary>
        public FaceViewerItemVm(FaceDetectedNotifyEvent rawEvent, Guid channelId, FaceRecord nullableRecord, double itemHeight,
            string channelName, FaceDatabaseClientCache faceDatabaseCache)
        {
            this.PhotoFaceItemVm = new PhotoFaceItemVm(rawEvent, itemHeight, channelId, faceDatabaseCache);
            Event = rawEvent;
            ChannelId = channelId;
            Id = rawEvent.FaceId;
            DateTime = rawEvent.EventTime;

            // HasInCatalog is set once here; the archive viewer uses it to decide whether the
            // dossier grid is shown.
            this.HasInCatalog = nullableRecord != null;

            this.ChannelName = channelName;

            // A temperature of zero or below counts as no reading. HasTemperature is false in that
            // case, but Temperature still holds the raw value: 36.6 gives true, while 0 or -1
            // gives false.
            this.HasTemperature = rawEvent.TemperatureDegreesCelsius > 0;
            this.Temperature = rawEvent.TemperatureDegreesCelsius;
        }

        /// <summary>
        /// Id канала
        /// </summary>
        public Guid ChannelId { get; }

        /// <summary>
        /// Время
        /// </summary>
        public DateTime DateTime { get; }

        /// <summary>
        /// Обнаружение
        /// </summary>
        public FaceDetectedNotifyEvent Event { get; }

        /// <summary>
        /// Id эвента
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Время локальное, созданное для вывода в список эвентов
        /// </summary>
        public DateTime DateTimeLocal => this.DateTime.ToLocalTime();

        /// <summary>
        /// Признак обнаружения опасного человека
        /// </summary>
        public bool IsAlarm
        {
            get => NotifyPropertyGet(() => this.IsAlarm);
            set => NotifyPropertySet(() => this.IsAlarm, value);
        }

        /// <summary>
        /// Имя
        /// </summary>
        public string FirstName
        {
            get => NotifyPropertyGet(() => this.FirstName);
            set => NotifyPropertySet(() => this.FirstName, value);
        }

        /// <summary>
        /// Доп информация
        /// </summary>
        public string AdditionalInfo
        {
            get => NotifyPropertyGet(() => this.AdditionalInfo);
            set => NotifyPropertySet(() => this.AdditionalInfo, value);
        }

        /// <summary>
        /// Computed on each read and never change-notified, so bindings see new groups only if they
        /// read the property again.
        /// </summary>
        public string GroupsString
        {
            get
            {
                if (this._databaseFaceGroups == null || this._databaseFaceGroups.Count == 0)
                {
                    return string.Empty;
                }

                // Puts each group name on its own line, and TrimEnd drops the newline left by the
                // last AppendLine: groups A and B give "A", a line break, then "B".
                var sb = new StringBuilder();
                foreach (var group in this._databaseFaceGroups)
                {
                    sb.AppendLine(group.Name);
                }

                return sb.ToString().TrimEnd();
            }
        }

        /// <summary>
        /// Название канала
        /// </summary>
        public string ChannelName
        {
            get => NotifyPropertyGet(() => this.ChannelName);
            set => NotifyPropertySet(() => this.ChannelName, value);
        }

        /// <summary>
        /// Отчество
        /// </summary>
        public string Patronymic
        {
            get => NotifyPropertyGet(() => this.Patronymic);
            set => NotifyPropertySet(() => this.Patronymic, value);
        }

        /// <summary>
        /// Фамилия
        /// </summary>
        public string LastName
        {
            get => NotifyPropertyGet(() => this.LastName);
            set => NotifyPropertySet(() => this.LastName, value);
        }

        /// <summary>
        /// Группы лиц
        /// </summary>
        public ObservableCollection<FaceDatabaseGroupItemVm> FaceDatabaseGroupItems
        {
            get => NotifyPropertyGet(() => FaceDatabaseGroupItems);
            set => NotifyPropertySet(() => FaceDatabaseGroupItems, value);
        }

        /// <summary>
        /// Признак наличия в каталоге людей
        /// </summary>
        public bool HasInCatalog
        {
            get => NotifyPropertyGet(() => HasInCatalog);
            set => NotifyPropertySet(() => HasInCatalog, value);
        }

        /// <summary>
        /// Видимый объект с событием
        /// </summary>
        public PhotoFaceItemVm PhotoFaceItemVm
        {
            get => NotifyPropertyGet(() => this.PhotoFaceItemVm);
            set => NotifyPropertySet(() => this.PhotoFaceItemVm, value);
        }

        /// <summary>
        /// Both are set only in the constructor and raise no change notifications.
        /// </summary>
        public bool HasTemperature { get; }

        public double Temperature { get; }
    }
}
