using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;

namespace InteractiveSearch.Common.CrossCameraTracking
{
    /// <summary>
    /// Класс, обрабатывающий объекты, полученные в периоде поиска объектов межкамерным трекингом.
    /// 
    /// Выполняет следующие функции:
    /// 1. Группирование объектов;
    /// 2. Выбор репрезентативных объектов из групп;
    /// 3. Выдача объектов, упорядоченных по группам, для дальнейшей обработки.
    /// 
    /// Входные данные - объекты <see cref="ArchiveFramePartResult"/>, полученные при поиске (<see cref="CrossCameraSearchCoordinator"/>).
    /// 
    /// Выходные данные:
    /// переупакованные объекты из входных данных в соответствии с группами. Присвоены id групп.
    /// </summary>
    internal class CrossCameraTrackingSearchWorker : BufferHelper<ArchiveFramePartResult>, IDisposable
    {
        /// <summary>
        /// Passed to the BufferHelper base together with the capacity of 8192.
        /// </summary>
        private const int KeepCount = 10;

        /// <summary>
        /// Объекты, полученные при поиске
        /// </summary>
        private List<ArchiveFramePartResult> _inputArchiveFramePartResults;

        /// <summary>
        /// Признак того, что пришли все объекты для сортировки и дальнейшей работы.
        /// </summary>
        public bool ThatsAllObjects { get; private set; }

        /// <summary>
        /// Конструктор обработчика объектов межкамерного трекинга
        /// </summary>
        public CrossCameraTrackingSearchWorker()
            : base(Guid.Empty, KeepCount, 8192)
        {
            _inputArchiveFramePartResults = new List<ArchiveFramePartResult>();
        }

        /// <summary>
        /// Занесение новой пачки объектов, полученных при поиске, для обработки 
        /// </summary>
        /// <param name="newArchiveFramePartResult">Пачка объектов</param>
        public void AddNewArchiveFramePartResult(ArchiveFramePartResult newArchiveFramePartResult)
        {
            // The finishing packet may also carry an object, so the flag is set and the Link is
            // still stored.
            if (newArchiveFramePartResult.Status.SearchFinished)
            {
                ThatsAllObjects = true;
            }

            if (newArchiveFramePartResult.Link != null)
            {
                _inputArchiveFramePartResults.Add(newArchiveFramePartResult);
            }
        }

        #region Формирование выходных данных / выходной очереди (ArchiveFramePartResult)
        /// <summary>
        /// Заполняет выходную очередь
        /// </summary>
        /// <returns>Результат заполнения очереди, -1 - работа компонента окончена</returns>
        protected override int EnqueueNext()
        {
            try
            {
                // Every exit path ends with a finish marker and returns -1, so the consumer always
                // gets an end signal, even on an error.
                if (Terminated)
                {
                    EnqueueFinishResult();
                    return -1;
                }

                // If grouping fails the objects are not published at all, and only the finish
                // marker is sent.
                if (ProcessInputObjects())
                {
                    //формирование выходных данных
                    if (_inputArchiveFramePartResults != null)
                    {
                        int count = _inputArchiveFramePartResults.Count;
                        for (int i = 0; i < count; i++)
                        {
                            dataQueue.Enqueue(_inputArchiveFramePartResults[i]);
                        }
                    }
                }

                EnqueueFinishResult();
                return -1;
            }
            catch (Exception ex)
            {
                EnqueueFinishResult();
                ErrorLogger.LogException(ex, "Ошибка при группировке объектов межкамерного трекинга");
                return -1;
            }
        }

        /// <summary>
        /// Сигнализация о том, что обработка объектов закончена
        /// </summary>
        private void EnqueueFinishResult()
        {
            // The finish marker has a null link and is flagged as finished; consumers must check
            // for it before using the Link.
            dataQueue.Enqueue(new ArchiveFramePartResult(null, DateTime.UtcNow, true));
        }

        /// <summary>
        /// Обработка (группировка и выбор репрезнтативных) объектов межкамерного трекинга
        /// </summary>
        /// <returns>результат работы, true - ок, false - произошла ошибка.</returns>
        protected virtual bool ProcessInputObjects()
        {
            if (_inputArchiveFramePartResults == null || _inputArchiveFramePartResults.Count == 0)
                return false;

            //Шаг 1. Получаем список объектов
            List<FramePartLink> inputList = _inputArchiveFramePartResults.Select(x => x.Link).ToList();

            //Сортируем по времени кадра
            inputList.Sort((x, y) => Nullable.Compare(x.frameTime, y.frameTime));

            //Шаг 2. Группируем объекты
            List<List<FramePartLink>> groups;
            FrameGrouper am = new FrameGrouper();
            if (!am.TryGroupObjects(inputList, out groups))
                return false;

            // Invalid groups are logged but not rejected; processing continues with the groups as
            // returned.
            bool error = FrameGrouper.CountInvalidGroups(groups) > 0;
            if (error)
            {
                ErrorLogger.LogError("Ошибка в группировке объектов");
            }

            // Member numbers are 1-based, and they are assigned before splitting, so they describe
            // the groups as first formed. For example, a group of 3 gets numbers 1, 2, 3 and a
            // count of 3 on each member.
            AssignGroupData(groups);

            //Шаг 3: выбираем объекты-представители групп
            if (! am.TrySplitGroups(ref groups))
                return false;

            // The second error is logged only if the first grouping was valid, so one fault is
            // reported once.
            if (!error && FrameGrouper.CountInvalidGroups(groups) > 0)
            {
                ErrorLogger.LogError("Ошибка в выборе репрезентативных объектов");
            }

            AssignGroupIDs(groups);

            //Шаг 4: Формирование новой очереди объектов.
            _inputArchiveFramePartResults = SelectResults(groups);

            return true;
        }

        private static void AssignGroupData(IReadOnlyList<List<FramePartLink>> groups)
        {
            var groupCount = groups.Count;
            for (int i = 0; i < groupCount; i++)
            {
                var cur = groups[i];
                if (cur != null)
                {
                    var cnt = cur.Count;
                    for (int j = 0; j < cnt; j++)
                    {
                        cur[j].GroupMemberCount = cnt;
                        cur[j].GroupMemberNumber = j + 1;
                    }
                }
            }
        }

        private static void AssignGroupIDs(List<List<FramePartLink>> groups)
        {
            var groupCount = groups.Count;
            var newGuids = new List<Guid>(groupCount);
            for (int i = 0; i < groupCount; i++)
            {
                var group = groups[i];

                // Empty groups add no id, so newGuids can be shorter than groups; the pairing then
                // depends on how AssignGroupValues matches them.
                if (group.Count == 0)
                    continue;

                // A group takes the id of its first object as its group id.
                newGuids.Add(group[0].id);
            }

            TrackGroupingHelpers.AssignGroupValues<FramePartLink, Guid>(groups, newGuids, (x, y) => x.GroupId = y);
        }

        /// <summary>
        /// Формирует выходную очередь объектов из оригинальных объектов при поиске и сформированных групп объектов. 
        /// </summary>
        /// <param name="groups">Сгруппированные данные</param>
        /// <returns>результат переупаковки (очередь объектов) - для дальнейшей обработки или выдачи результатов поиска</returns>
        private List<ArchiveFramePartResult> SelectResults(List<List<FramePartLink>> groups)
        {
            if (groups == null)
                return null;

            if (_inputArchiveFramePartResults == null)
                return null;

            List<ArchiveFramePartResult> results = new List<ArchiveFramePartResult>();

            int groupCount = groups.Count;
            for (int i = 0; i < groupCount; i++)
            {
                List<FramePartLink> curGroup = groups[i];
                if (curGroup != null && curGroup.Count > 0)
                {
                    // Within a group the results keep their original arrival order, not the group
                    // order; an object that lies in several groups appears more than once.
                    List<ArchiveFramePartResult> sortedResults = _inputArchiveFramePartResults.Where(b => curGroup.Contains(b.Link)).ToList();
                    results.AddRange(sortedResults);
                }
            }

            return results;
        }
        #endregion

        /// <summary>
        /// Закрывает ресурсы на выделенной памяти
        /// </summary>
        public void Dispose()
        {
            dataQueue.Dispose();
        }
    }
}
