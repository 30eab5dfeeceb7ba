/*
 * Answers a request for the date-time intervals that have archive records on a set of channels.
 * _Initialize gathers the intervals from each channel's video archive within the requested time
 * range. It puts them all into one list and enqueues that list on a queue the streamed base class
 * reads through queueReader. _WorkDone reports completion once that queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving;
using Gardalor.NewArchive;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer.ArchiveProcessors
{
    /// <summary>
    /// Обработка запроса на получение дней, за которые есть записи в архиве
    /// </summary>
    [RequestProcessorRegInfo(NeedAuth = true,
                             NeedConfig = true,
                             NeedLicense = true,
                             NeedSameVersion = false)]
    public class ArchiveDateTimeIntervalRequestProcessor : StreamedRequestProcessor<ArchiveDateTimeIntervalsRequest, List<ArchiveDateTimeInterval>>
    {
        private readonly DataQueue<List<ArchiveDateTimeInterval>> _queue;

        /// <summary>
        /// конструктор
        /// </summary>
        public ArchiveDateTimeIntervalRequestProcessor()
        {
            _queue = new DataQueue<List<ArchiveDateTimeInterval>>(100, false, false);

            MaxSentObjects = 2; 
            // Assigning queueReader hands the queue to the base class, which reads the lists to
            // send from it.
            queueReader = _queue;
        }

        /// <summary>
        /// строковое представление класса
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "ArchiveDateTimeIntervalRequestProcessor";
        }

        /// <summary>
        /// инициализация
        /// </summary>
        /// <param name="request"></param>
        protected override void _Initialize(ArchiveDateTimeIntervalsRequest request)
        {
            var reader = ServerContext.GetArchiveReader();
            // When there is no archive reader, nothing is enqueued, so _WorkDone is true at once
            // and no interval list is queued.
            if (reader == null)
            {
                LoggerFactory.LogError("Ошибка archiveReader == null в обработчике запроса на получения дней за которые есть архив.");
                return;
            }

            var res = new List<ArchiveDateTimeInterval>();            
            foreach (var channelId in request.ChannelIds)
            {
                // Only the Video media type is queried, in the archive type the request names.
                var mediaId = new MediaRequest(request.ArchiveType, Gardalor.NewArchive.MediaTypes.Video, channelId);

                // The using block disposes each channel's media reader once its intervals are
                // read.
                using(var mediaReader = reader.GetMediaReader(mediaId))
                {
                    var temp = mediaReader.FindArchiveDateTimeIntervals(request.FromTime, request.ToTime);
                    // Every channel's intervals go into one list with no channel marker or
                    // sorting; channels with 3 and 2 intervals give one list of 5.
                    res.AddRange(temp);
                }
            }

            // The list is enqueued even when it is empty, for example when ChannelIds has no
            // entries.
            _queue.Enqueue(res);
        }

        /// <summary>
        /// подготовка данных к отправке
        /// </summary>
        /// <param name="request"></param>
        protected override void _PrepareDataForSending(ArchiveDateTimeIntervalsRequest request)
        {

        }

        /// <summary>
        /// работа завершена
        /// </summary>
        protected override bool _WorkDone
        {
            get { return _queue.Count <= 0; }
        }

        /// <summary>
        /// освобождение ресурсов
        /// </summary>
        protected override void _Release()
        {

        }
    }
}
