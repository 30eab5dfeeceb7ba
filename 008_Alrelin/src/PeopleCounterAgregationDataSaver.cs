using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;

using Gardalor;
using Gardalor.Archiving;
using Gardalor.Analysis.TrackerNS;
using Gardalor.RealTimeFrameProviding;


    /// <summary>
    /// Класс сохраняет данные подсчета посетителей в файл с заданным периодом обновления
    /// </summary>
    class PeopleCounterAgregationDataSaver
	{
		#region Fields

        /// <summary>
        /// Читатель мета информации
        /// </summary>
        private readonly IArchiveEventsReader _eventsReader;

        /// <summary>
        /// Интервал времени для обновления результатов
        /// </summary>
        private static readonly TimeSpan _saveResultsInterval = new TimeSpan(0, 0, 1, 0);

        /// <summary>
        /// Идентификатор типа события подсчета посетителей
        /// </summary>
        private static readonly Guid _peopleCountingEventTypeId = typeof(PeopleCountingEvent).GUID;

        /// <summary>
        /// Запас времени при поиске событий
        /// </summary>
        private static readonly TimeSpan _searchMargin = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Идентификатор анализируемого канала
        /// </summary>
        private readonly Guid _channelId;

        /// <summary>
        /// Последние сохраненные данные
        /// </summary>
        private CountSnapshot _lastData = new CountSnapshot();

        /// <summary>
        /// Формирователь результата пересчета
        /// </summary>
        private readonly PeopleCountingCsvWriter _resultBuilder;

        /// <summary>
        /// Время начала интервала
        /// </summary>
        private DateTime _intervalStart;

        /// <summary>
        /// Сохранять за интервал или сразу.
        /// </summary>
        private bool _saveAtOneOperation;

        /// <summary>
        /// Дата начала последнего анализируемого периода
        /// </summary>
        private DateTime _unloadTime;

        /// <summary>
        /// Путь к файлу, куда текущие данные будут сохранены
        /// </summary>
        private string _filePath;

        /// <summary>
        /// Объект для ротации файла.
        /// </summary>
        private readonly PeopleCountingFileManager _fileRotation;

        /// <summary>
        /// Время сохранения в файл
        /// </summary>
        private DateTime _saveTime;

        /// <summary>
        /// Время, за которое следует сохранять данные подсчёта.
        /// </summary>
        private readonly PeopleCountingReportPeriodDuration _timePeriod;

        /// <summary>
        /// Период разгрузки
        /// </summary>
        private readonly PeopleCountingReportPeriodDuration _unloadPeriod;

        private bool _isSaveEnabled;

        #endregion

        #region Public properties

        /// <summary>
        /// Сохранять ли данные подсчёта.
        /// </summary>
        public bool IsSaveEnabled
        {
            get { return _isSaveEnabled; }
            set { _isSaveEnabled = value; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="configReader">Чтения конфигурации сервера</param>
        /// <param name="archiveEventsReader">Чтения архива</param>
        /// <param name="channelSettings">Настройки канала для анализа событий подсчета.</param>
        /// <param name="channelId">Идентификаторы анализируемых каналов</param>
        public PeopleCounterAgregationDataSaver(IPluginsConfigReader configReader, IArchiveEventsReader archiveEventsReader, ChannelSettings channelSettings, Guid channelId)
		{
            // Without settings or alerts nothing is saved and every other field stays unset, so
            // OnTimer must not run while IsSaveEnabled is false.
            if (channelSettings == null || channelSettings.Alerts.Count == 0)
            {
                IsSaveEnabled = false;
                return;
            }

            // Only the first alert is used; its flag, path, periods and variant configure the
            // whole saver.
            IsSaveEnabled    = channelSettings.Alerts.First().IsSavePCData;
            if (!IsSaveEnabled)
            {
                return;
            }

            var pathToFiles = channelSettings.Alerts.First().PathToSavedPCData;
            _timePeriod     = channelSettings.Alerts.First().SavePCDataDuration;
            _unloadPeriod   = channelSettings.Alerts.First().SavePCDataUnloadFrequency;

            // Both the last save time and the rotation anchor start at construction, so the first
            // report interval begins now.
            _saveTime       = DateTime.UtcNow;
            _unloadTime     = _saveTime;

            _eventsReader   = archiveEventsReader;
            _channelId      = channelId;
            var peopleCountingVariant = channelSettings.Alerts.First().PCVariant;
            _resultBuilder  = new PeopleCountingCsvWriter(channelId, peopleCountingVariant, configReader);
            _saveAtOneOperation     = false;

            _intervalStart  = DateTime.UtcNow;

            // MinValue marks that no baseline counter has been read yet; ReadDataFromDb then
            // fetches one with a margin before the interval.
            _lastData.Timestamp = DateTime.MinValue;

            try
            {
                if (!Directory.Exists(pathToFiles))
                    Directory.CreateDirectory(pathToFiles);
            }
            catch (Exception ex)
            {
                // If the folder can't be created, saving is switched off and _fileRotation stays
                // null.
                IsSaveEnabled     = false;
                ActivityLogger.Error(ex,
                    string.Format("Ошибка при попытке создать каталог {0} для сохранения результатов подсчета", pathToFiles));
                return;
            }
            _fileRotation   = new PeopleCountingFileManager(_unloadPeriod, _resultBuilder.ChannelName(), pathToFiles);
        }
        #endregion
      

        #region Public methods
        /// <summary>
        /// Проверка необходимости обновить информацию и выполнение данной операции
        /// </summary>
        public void OnTimer()
        {
            var now = DateTime.UtcNow;
            // Period checks use local time so report boundaries follow the wall clock, while
            // stored times stay in UTC.
            if (!PeopleCountingFileManager.IsTimeExceeded(now.ToLocalTime(), _saveTime.ToLocalTime(), _timePeriod))
                return;

            // The interval end is fixed once per save cycle and kept across ticks until the write
            // finishes.
            if (!_saveAtOneOperation)
            {
                _saveAtOneOperation = true;
                now = now.ToLocalTime();
                // Seconds are dropped, so a tick at 10:37:42 local sets the interval end to
                // 10:37:00, stored in UTC.
                _intervalStart = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Local).ToUniversalTime();
            }

            // Waits one more minute past the truncated minute before reading, so events near the
            // boundary have time to reach the archive.
            if (!IsIntervalElapsed(_intervalStart, now.ToUniversalTime()))
                return;

            // The file path is resolved lazily on the first write and kept until the unload period
            // rotates it.
            if (string.IsNullOrEmpty(_filePath))
                _filePath = _fileRotation.FindExistingFile(_unloadTime);

            var counters = ReadDataFromDb(_channelId, _saveTime, _intervalStart, _timePeriod);
            if (counters != null && counters.Count > 0)
                SaveToFile(counters, _filePath);
            // The next interval starts where this one ended, even when nothing was read, so
            // intervals never overlap.
            _saveTime = _intervalStart;
            _saveAtOneOperation = false;

            //здесь эме мы проверяем чтобы не создавать сразу несколько файлов!!!
            //допустим в последняя точка аггрегации была за 12 часов до окончания последнего дня 
            // и разгрузка у нас одни сутки, то в файл за предыдущий день запишем и свежие данные

            if (!PeopleCountingFileManager.IsTimeExceeded(_intervalStart.ToLocalTime(), _unloadTime.ToLocalTime(), _unloadPeriod))
                return;
            // Rotation is checked only after writing, so the data ending this interval goes into
            // the old file and the new file begins with the next interval.
            _unloadTime = _intervalStart;
            _filePath = _fileRotation.BuildNewFileName(_unloadTime);

        }

        #endregion

        #region Private methods

        /// <summary>
        /// Прошел ли интервал обновления результатов с начала интервала
        /// </summary>
        /// <param name="start">Время начала интервала</param>
        /// <param name="now">Текущее время</param>
        private static bool IsIntervalElapsed(DateTime start, DateTime now)
        {
            // Both arguments must be UTC; with mixed kinds the subtraction is off by the UTC
            // offset.
            return now - start >= _saveResultsInterval;
        }

        /// <summary>
        /// Получить данные из хранилища
        /// </summary>
        /// <param name="channelId">Идентификатор канала</param>
        /// <param name="startTime">Время начала интервала</param>
        /// <param name="finishTime">Время окончания интервала</param>
        private List<CountSnapshot> ReadDataFromDb(Guid channelId, DateTime startTime, DateTime finishTime, PeopleCountingReportPeriodDuration timePeriod)
        {
            var aggregateResults = new List<CountSnapshot>();

            var ids = new List<Guid> { channelId };

            var fromTime = startTime;
            var toTime = finishTime;

            var reader = _eventsReader;
            var newData = new CountSnapshot { Timestamp = DateTime.MinValue };

            #region Если запись идет впервые - берем данные с запасом.
            // The first read takes the baseline as the earliest event from one second before the
            // start, because the counters are cumulative.
            if (_lastData.Timestamp == DateTime.MinValue)
            {
                var newStartTime = fromTime - _searchMargin;
                //берём первое значение
                var edt = new SpecialEventsSearchParams(ids.ToSelectedItemsStrict(), _peopleCountingEventTypeId, SelectedItems<EventCategories>.CreateAll(), newStartTime, finishTime, true, 0, 1);
                var events = reader.FindSpecialEvents(edt);
                if (events != null && events.Events != null && events.Events.Count() != 0)
                {
                    IArchiveEvent firstEvent = events.Events[0];
                    var pcEvent = (PeopleCountingEvent)firstEvent.RawEvent;
                    _lastData.InCount = pcEvent.InCount;
                    _lastData.OutCount = pcEvent.OutCount;
                    _lastData.Timestamp = fromTime;
                }
                else
                {
                    ActivityLogger.Warning("PcCount: не удалось прочитать значения для начала интервала; fromQ:" + fromTime +
                        "," + fromTime.ToBinary() + "; toQ:" + toTime + "," + toTime.ToBinary() + "");
                    // With no baseline event, an empty list is returned and _lastData stays unset,
                    // so the next call tries again.
                    return aggregateResults;
                }
            }
            #endregion

            var newEndTime = toTime + _searchMargin;
            // The end read searches in the other order, reaching one second past the end, and
            // takes the first event found as the closing counter value.
            var edt2 = new SpecialEventsSearchParams(ids.ToSelectedItemsStrict(), _peopleCountingEventTypeId, SelectedItems<EventCategories>.CreateAll(), fromTime, newEndTime, false, 0, 1);
            var lastEvents = reader.FindSpecialEvents(edt2);
            if (lastEvents != null && lastEvents.Events != null && lastEvents.Events.Count() != 0)
            {
                IArchiveEvent lasEvent = lastEvents.Events[0];
                var pcLastEvent = (PeopleCountingEvent)lasEvent.RawEvent;
                newData.InCount = pcLastEvent.InCount;
                newData.OutCount = pcLastEvent.OutCount;
                newData.Timestamp = toTime;

                ActivityLogger.Debug(string.Format("request done. from:{0} to:{1}", fromTime, toTime));
            }
            else
            {
                newData.Timestamp = DateTime.MinValue;
                ActivityLogger.Warning("PcCount: не удалось прочитать значения для конца интервала; fromQ:" + fromTime +
                    "," + fromTime.ToBinary() + "; toQ:" + toTime + "," + toTime.ToBinary() + "");
                return aggregateResults;
            }

            // Counters are cumulative, so the interval value is the difference: baseline In 120
            // and end In 135 give 15. A counter reset gives a negative number.
            var newInCount = newData.InCount - _lastData.InCount;
            var newOutCount = newData.OutCount - _lastData.OutCount;

            aggregateResults.Add(new CountSnapshot
            {
                InCount = newInCount,
                OutCount = newOutCount,
                TotalCount = newInCount - newOutCount,
                Timestamp = fromTime
            });

            ActivityLogger.Debug("result; in:" + newInCount + " out:" + newOutCount);
            //сохраняем последний считанный результат для следующего расчета
            if (newData.Timestamp != DateTime.MinValue)
                _lastData = newData;
            return aggregateResults;

        }


        /// <summary>
        /// Сохранить данные в файл
        /// </summary>
        /// <param name="data">Список данных для сохранения</param>
        /// <param name="fileName">Имя файла, куда сохранить данные</param>
        private void SaveToFile(List<CountSnapshot> data, string fileName)
        {
            StringBuilder sb = new StringBuilder();

            //оформить структуру в виде заголовка (пережде всево)
            if (!File.Exists(fileName))
                _resultBuilder.WriteHeader(sb);

            _resultBuilder.WriteRows(sb, data);


            try
            {
                // The file is opened for appending in UTF-8 and any IOException is logged, and
                // that interval's row is lost rather than retried.
                using (var writer = new StreamWriter(fileName, true, Encoding.UTF8))
                {
                    writer.Write(sb.ToString());
                    writer.Close();
                }
            }
            catch (IOException ex)
            {
                ActivityLogger.Error(ex,
                    string.Format("Ошибка при записи результатов подсчета в файл {0}", fileName));
            }//возможно уже открыт другим писарем
        }
        #endregion
    }
