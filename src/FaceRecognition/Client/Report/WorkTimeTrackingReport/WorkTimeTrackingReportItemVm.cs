namespace FaceRecognition.Client.Report.WorkTimeTrackingReport
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;

    using FaceRecognition.Client.FaceDatabase;
    using FaceRecognition.Common;
    using FaceRecognition.Settings;

    using GUISDK.Helpers;

    using Brushes = System.Windows.Media.Brushes;

    /// <summary>
    /// One report row for a person, holding their intervals per zone and the breach flags that the
    /// view uses for colouring.
    /// </summary>
    internal class WorkTimeTrackingReportItemVm : BaseViewModel, IDisposable
    {
        #region Constants

        /// <summary>
        /// Количество видимых групп в списке
        /// </summary>
        private const int MaxGroupsCountInList = 3;

        #endregion

        #region Fields

        /// <summary>
        /// Группы записи из базы
        /// </summary>
        private readonly List<FaceGroup> _databaseFaceGroups;

        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="faceRecord">Запись из базы</param>
        public WorkTimeTrackingReportItemVm(FaceRecord faceRecord)
        {
            this.FaceRecord = faceRecord;
            // Starts empty so the zone lookups below never meet a null list.
            FaceInZoneIntervals = new List<WorkTimeIntervalsInZone>();
            this.GroupItems = new ObservableCollection<FaceDatabaseGroupItemVm>();
            _databaseFaceGroups = faceRecord.Groups;

            // Сделать названия групп, которые видны в видимом списке групп
            foreach (FaceGroup faceGroup in faceRecord.Groups)
            {
                // The flag is set only when a fourth group appears. For example, three groups give
                // three items and false, and five groups give three items and true.
                this.IsGroupsCountExceeded = this.GroupItems.Count >= MaxGroupsCountInList;
                if (this.IsGroupsCountExceeded)
                {
                    return;
                }

                var vm = new FaceDatabaseGroupItemVm(faceGroup.Name, Brushes.Transparent);
                this.GroupItems.Add(vm);
            }
        }

        #region Properties

        /// <summary>
        /// Запись из базы
        /// </summary>
        public FaceRecord FaceRecord
        {
            get => NotifyPropertyGet(() => this.FaceRecord);
            private set => NotifyPropertySet(() => this.FaceRecord, value);
        }

        /// <summary>
        /// Имя
        /// </summary>
        public string FirstName => FaceRecord.FirstName;

        /// <summary>
        /// Фамилия
        /// </summary>
        public string LastName => FaceRecord.LastName;

        /// <summary>
        /// Отчество
        /// </summary>
        public string Patronymic => FaceRecord.Patronymic;

        /// <summary>
        /// Время наступления нарушения "Ранний уход". Localtime
        /// </summary>
        public DateTime? TimeTo { get; set; }

        /// <summary>
        /// Время наступления нарушения "Опоздание". Localtime
        /// </summary>
        public DateTime? TimeFrom { get; set; }

        /// <summary>
        /// Минимальное допустимое в зоне время
        /// </summary>
        public TimeSpan? MinInterval { get; set; }

        /// <summary>
        /// Максимально допустимое время в зоне
        /// </summary>
        public TimeSpan? MaxInterval { get; set; }

        /// <summary>
        /// Дата интервалов времени в зоне
        /// </summary>
        public DateTime LocalDate
        {
            get => this.NotifyPropertyGet(() => this.LocalDate);
            set => this.NotifyPropertySet(() => this.LocalDate, value);
        }

        /// <summary>
        /// Зона, по которой будет формироваться отчёт по совпадению фильтра "Группы зон"
        /// </summary>
        public WorkTimeZone FilterZone { get; set; }

        /// <summary>
        /// Интервалы времени нахождения в зонах
        /// </summary>
        public List<WorkTimeIntervalsInZone> FaceInZoneIntervals { get; set; }

        #region Total time

        /// <summary>
        /// Общее время нахождения в зоне
        /// </summary>
        public string TotalTimeInZone => GetWorkTimeIntervalsOnFilteringZone()?.IntervalsLengthString;

        /// <summary>
        /// Количество интервалов
        /// </summary>
        public int IntervalsCount => GetWorkTimeIntervalsOnFilteringZone()?.Intervals.Count ?? 0;

        /// <summary>
        /// Нарушение, что есть отдельный конечный интервал <see cref="IntervalType.OnlyEnd"/>
        /// </summary>
        public bool HasAnyOnlyEndInterval => GetWorkTimeIntervalsOnFilteringZone()?.Intervals.Any(i => i.IntervalType == IntervalType.OnlyEnd) ?? false;

        #endregion

        #region Время первого входа/последнего выхода

        /// <summary>
        /// Дата-время первого входа
        /// </summary>
        public DateTime? DateTimeFirstEntrance
        {
            get => this.NotifyPropertyGet(() => this.DateTimeFirstEntrance);
            set => this.NotifyPropertySet(() => this.DateTimeFirstEntrance, value);
        }

        /// <summary>
        /// Дата-время последнего выхода
        /// </summary>
        public DateTime? DateTimeLastExit
        {
            get => this.NotifyPropertyGet(() => this.DateTimeLastExit);
            set => this.NotifyPropertySet(() => this.DateTimeLastExit, value);
        }

        #endregion

        #region Окрашивание

        /// <summary>
        /// Нарушение, что человек ушёл раньше
        /// </summary>
        public bool IsViolationTimeTo
        {
            get
            {
                if (DateTimeLastExit == null || TimeTo == null)
                {
                    return false;
                }

                DateTime timeExit = DateTimeLastExit.Value;
                // Keeps only the time of day, placed on DateTime.MinValue, so it can be compared
                // with TimeTo. For example, an exit at 17:42:10 on any date becomes 17:42:10.
                // Milliseconds are dropped.
                DateTime timeExitDay = DateTime.MinValue.AddHours(timeExit.Hour).AddMinutes(timeExit.Minute).AddSeconds(timeExit.Second);

                return timeExitDay < TimeTo.Value;
            }
        }

        /// <summary>
        /// Нарушение, что человек опоздал
        /// </summary>
        public bool IsViolationTimeFrom
        {
            get
            {
                // A TimeFrom with zero ticks means that no lateness limit is set.
                if (DateTimeFirstEntrance == null || TimeFrom == null || TimeFrom.Value.Ticks == 0)
                {
                    return false;
                }

                DateTime timeEntrance = DateTimeFirstEntrance.Value;
                // Keeps only the time of day, as with the exit time, so any date compares the same
                // way.
                DateTime timeEntranceDay = DateTime.MinValue.AddHours(timeEntrance.Hour).AddMinutes(timeEntrance.Minute).AddSeconds(timeEntrance.Second);

                return timeEntranceDay > TimeFrom.Value;
            }
        }

        /// <summary>
        /// Время интервалов на фильтрованной зоне находится вне заданных интервалов
        /// </summary>
        public bool IsViolationInterval
        {
            get
            {
                WorkTimeIntervalsInZone intervalsOnZone = GetWorkTimeIntervalsOnFilteringZone();
                // Without intervals in the filter zone, or with neither limit set, there is no
                // breach.
                if (intervalsOnZone == null || (MinInterval == null && MaxInterval == null))
                {
                    return false;
                }

                // Both limits are inclusive. For example, 8h in the zone against a minimum of 8h
                // is not a breach.
                TimeSpan intervalsOnZoneTotalTime = intervalsOnZone.IntervalsLength;

                bool intervalNotLessThenMin = true;
                if (MinInterval != null)
                {
                    intervalNotLessThenMin = intervalsOnZoneTotalTime >= MinInterval.Value;
                }

                bool intervalNotGreaterThenMax = true;
                if (MaxInterval != null)
                {
                    intervalNotGreaterThenMax = intervalsOnZoneTotalTime <= MaxInterval.Value;
                }

                return !intervalNotLessThenMin || !intervalNotGreaterThenMax;
            }
        }

        #endregion

        #region Группы

        /// <summary>
        /// Видимые группы (выведены в список в видимой части строки отчета).
        /// </summary>
        public ObservableCollection<FaceDatabaseGroupItemVm> GroupItems
        {
            get => NotifyPropertyGet(() => this.GroupItems);
            set => NotifyPropertySet(() => this.GroupItems, value);
        }

        /// <summary>
        /// Является ли общее количество групп большим, чем допуск видимости в списке
        /// </summary>
        public bool IsGroupsCountExceeded
        {
            get => NotifyPropertyGet(() => this.IsGroupsCountExceeded);
            set => NotifyPropertySet(() => this.IsGroupsCountExceeded, value);
        }

        /// <summary>
        /// Cтрока со всеми названиями всех групп человека. Через 'enter'
        /// </summary>
        public string GroupsString
        {
            get
            {
                if (_databaseFaceGroups == null || _databaseFaceGroups.Count == 0)
                {
                    return string.Empty;
                }

                var groupsBuilder = new StringBuilder();
                foreach (FaceGroup group in _databaseFaceGroups)
                {
                    groupsBuilder.AppendLine(group.Name);
                }

                // TrimEnd removes the line break left by the final AppendLine.
                return groupsBuilder.ToString().TrimEnd();
            }
        }

        #endregion

        #endregion

        #region Public methods

        /// <summary>
        /// Освободить ресурсы
        /// </summary>
        public void Dispose()
        {
            // Intervals are disposed before the list is cleared. After this call the row no longer
            // holds a FaceRecord, so its name properties must not be read.
            foreach (WorkTimeIntervalsInZone intervalsInZone in FaceInZoneIntervals)
            {
                intervalsInZone.Dispose();
            }

            FaceInZoneIntervals.Clear();
            GroupItems.Clear();
            FilterZone = null;
            FaceRecord = null;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Получить интервал по филтрованой зоне
        /// </summary>
        private WorkTimeIntervalsInZone GetWorkTimeIntervalsOnFilteringZone()
        {
            // With no filter zone this matches only an interval whose ZoneId compares equal to
            // null.
            return FaceInZoneIntervals.Find(f => f.Zone.ZoneId == this.FilterZone?.ZoneId);
        }

        #endregion
    }
}
