namespace OrionPlugin.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using OrionWsdlService;

    /// <summary>
    /// Служба прослушивания событий
    /// </summary>
    internal class OrionEventListener : IDisposable
    {
        /// <summary>
        /// Пауза между опросом событий
        /// </summary>
        private const int PollingDelayMs = 500;

        /// <summary>
        /// Версия SDK для подключения к Orion Service
        /// </summary>
        private readonly OrionClient _sdk;

        /// <summary>
        /// Признак необходимости остановки потока опроса событий
        /// </summary>
        private volatile bool _isRunning;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="sdk">Версия SDK к подключения к Orion Service</param>
        private OrionEventListener(OrionClient sdk)
        {
            _sdk = sdk;
        }

        /// <summary>
        /// Событие получения события. Возвращает полученное событие
        /// </summary>
        public event Action<OrionEvent> EventReceived;

        /// <summary>
        /// Создает и запускает службу прослушивания событий
        /// </summary>
        public static OrionEventListener Start(OrionClient sdk)
        {
            OrionEventListener d = new OrionEventListener(sdk);
            d.StartThread();
            return d;
        }

        /// <summary>
        /// Останавливает службу прослушивания событий
        /// </summary>
        public void Dispose()
        {
            _isRunning = false;
        }

        /// <summary>
        /// Стартует фоновый поток с прослушиванием событий
        /// </summary>
        private void StartThread()
        {
            _isRunning = true;
            Thread thread = new Thread(ReceiveEvents) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Фоновый поток с прослушиванием событий
        /// </summary>
        private void ReceiveEvents()
        {
            // The first poll looks back five seconds, so events from just before start are also
            // delivered.
            var startOfPeriod = DateTime.Now.AddSeconds(-5);
            List<TEvent> receivedEventsPreviousStep = new List<TEvent>();

            while (_isRunning)
            {
                var endOfPeriod = DateTime.Now;
                // If the clock has gone back past the window start, the end is forced one second
                // after the start so the queried range never has a negative length.
                if (endOfPeriod < startOfPeriod)
                {
                    // Бывает так, что компьютеры рассинхронизированы на секунду-две. Этого допустить нельзя - сдвигаем время окончания
                    endOfPeriod = startOfPeriod.AddSeconds(1);
                }

                try
                {
                    // Получяем количество событий
                    int eventNumber = _sdk.GetEventsNumber(startOfPeriod, endOfPeriod);
                    OrionLogger.Instance.LogDebug(
                        $"ReceiveEvents. Got {eventNumber} " +
                        $"from {startOfPeriod:O} to {endOfPeriod:O}");

                    // Получаем события
                    List<TEvent> receivedEvents = new List<TEvent>(eventNumber);
                    // The count and the pages are separate calls, so the loop keeps paging by
                    // offset until the counted total is reached. If a page comes back empty before
                    // then, paging stops with the events received so far.
                    while (receivedEvents.Count < eventNumber)
                    {
                        List<TEvent> part = _sdk.GetEvents(startOfPeriod, endOfPeriod, receivedEvents.Count, eventNumber - receivedEvents.Count);
                        if (part.Count == 0)
                        {
                            break;
                        }

                        receivedEvents.AddRange(part);
                    }

                    // Из полученных событий удаляем ранее полученные
                    List<string> ids = receivedEventsPreviousStep.Select(x => x.EventId).ToList();
                    List<TEvent> newEvents = new List<TEvent>();
                    foreach (TEvent receivedEvent in receivedEvents)
                    {
                        // Events already passed on in the previous step are skipped by id, because
                        // the new window can overlap the previous one.
                        if (ids.Contains(receivedEvent.EventId))
                        {
                            continue;
                        }

                        // Events are also skipped if date, type and item match an event from the
                        // previous step, which catches repeats that arrive with a different id.
                        if (receivedEventsPreviousStep.Any(e => e.EventDate == receivedEvent.EventDate &&
                                                                e.EventTypeId == receivedEvent.EventTypeId &&
                                                                e.ItemId == receivedEvent.ItemId))
                        {
                            continue;
                        }

                        newEvents.Add(receivedEvent);
                    }

                    // Обработка событий
                    ProcessEvents(newEvents);

                    // Границой событий следующего периода делаем максимальное время из уже полученных событий
                    var latestEvent = newEvents.OrderByDescending(x => x.EventDate).FirstOrDefault();
                    // With no new events the window start stays where it is, so the next poll
                    // covers the same range again plus the elapsed time.
                    startOfPeriod = latestEvent?.EventDate ?? startOfPeriod;

                    // Опрашиваем события входяшие в границу границу события из предыдущего плюс 1 мс что бы избежать повтора
                    startOfPeriod = startOfPeriod.AddMilliseconds(1);
                    // Only the events from the latest step with new events are kept for the repeat
                    // check. An event that repeats two or more such steps later is passed on again.
                    if (newEvents.Count > 0)
                    {
                        receivedEventsPreviousStep = newEvents;
                    }
                }
                catch (OrionServiceException e)
                {
                    // Ошибка сервиса обычно означает проблемы в интеграционном профиле. Например незаполненные, или неверно заполненные поля в интеграционном профиле.
                    // Чаще всего это не фаталбные ошибки и можно продолжать работать дальше, поэтому просто это выводим в лог без обработки
                    OrionLogger.Instance.LogException(e, "Orion error while getting events. Continue cycle");
                }
                catch (Exception e)
                {
                    // Any failure other than a service error is treated as a broken connection,
                    // and the client is reinitialized in place. The window and the previous-step
                    // list are left as they were, so the next poll retries the same range.
                    OrionLogger.Instance.LogException(e, "Exception while getting events. Reinitializing");
                    try
                    {
                        _sdk.Reinitialize();
                    }
                    catch (Exception ex)
                    {
                        OrionLogger.Instance.LogException(ex, "Error while reinitializing");
                    }
                }
                finally
                {
                    // The pause also runs after a failure, so a server that is down is polled at
                    // most twice a second.
                    Thread.Sleep(PollingDelayMs);
                }
            }
        }

        /// <summary>
        /// Обработка события
        /// </summary>
        private void ProcessEvents(List<TEvent> receivedEvents)
        {
            foreach (TEvent receivedEvent in receivedEvents)
            {
                // An unknown type id gives an empty description and a non-alarm event rather than
                // an error.
                TEventType eventType = _sdk.EventTypes.FirstOrDefault(x => x.Id == receivedEvent.EventTypeId);
                string description = eventType?.Description ?? string.Empty;
                bool isAlarm = eventType?.IsAlarm ?? false;
                string sectionName = _sdk.Sections.FirstOrDefault(x => x.Id == receivedEvent.SectionId)?.Name ?? string.Empty;
                int itemId = receivedEvent.ItemId;
                OrionEvent orionEvent = new OrionEvent(receivedEvent, description, isAlarm, sectionName, itemId);
                // Handlers run on the polling thread. A handler that throws is logged, and the rest
                // of this batch is still delivered.
                try
                {
                    EventReceived?.Invoke(orionEvent);
                }
                catch (Exception e)
                {
                    OrionLogger.Instance.LogException(e, "Exception in event handler");
                }
            }
        }
    }
}
