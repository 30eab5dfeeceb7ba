using System;
using System.Collections;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Action_;
using Gardalor.Analysis.TrackerNS;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Turns per-frame recognition groups into tracks, passes them to alert processors and forwards
/// every event through GenerateEvent.
/// </summary>
public class TrackProcessor
{
    // Текущие настройки канала 
    private ChannelSettings _settings;

    // Автомат для построения треков
    private readonly TrackBuilder _trackBuilder;

    // Набор неквалифицированных тревог
    private List<AlertProcessorBase> _alertProcessors;

    // Из этой таблицы связываем ID объекта на кадре с Track
    private readonly Hashtable _blobTrackLinks;

    // ID канала
    private readonly Guid _channelGuid;

    private readonly FrameProcessedNotifier _frameNotifier;

    // Дополнительные опции
    private readonly ArchiveReaderContext _archiveContext; 

    public event GenerateEventDelegate GenerateEvent;

    // Процессор может быть ситуирован в двух режимах работы - до квалификации и после. При этом режимы не должны пересекаться
    
    public TrackProcessor(ChannelSettings settings, Guid channelGUID, object additionalOptions)
    {
      _settings = settings;
      _channelGuid = channelGUID;
      _trackBuilder = new TrackBuilder();
      // Processors exist only after UpdateSettings; until then per-frame alert processing is
      // skipped.
      _alertProcessors = null;
      _blobTrackLinks = new Hashtable();
      _frameNotifier = new FrameProcessedNotifier();
      _frameNotifier.GenerateEvent += ProcessAlertEvent;
      if (additionalOptions != null)
      {
        // When additionalOptions is not an ArchiveReaderContext this stays null, and the tracker
        // then emits link and element events by itself.
        _archiveContext = additionalOptions as ArchiveReaderContext;
      }
    }

    // Отключает и зачищает квалификационные процессоры
    private void DetachAlertProcessors()
    {
      if (_alertProcessors == null)
        return;

      foreach (var processor in _alertProcessors)
      {
        // Unsubscribing first keeps replaced processors from still forwarding events.
        processor.GenerateEvent -= ProcessAlertEvent;
      }

      _alertProcessors = null;
    }

    private void GenerateTrackLinkEvent(Guid trackGuid, Guid movingObjectId)
    {
      TrackMoLinkEvent newEvent = new TrackMoLinkEvent();
      newEvent.TrackID = trackGuid;
      newEvent.MotionObjectID = movingObjectId;

      GenerateEvent?.Invoke(newEvent, false);
    }

    // Метод обработки трека - каждое закрытие трека приводит к его повторной обработке
    // Данный метод либо присваивает часть метаданных треку, либо (если квалификация не настроена) генерит событие о треке сразу
    // Сам трек генерится в случае если нет квалифицированных трекинговых тревог, они всегда генерятся с закрытием трека по дедлайну
    private void ProcessDeletedTrack(OneTrackBuilder track, GroupDescriptionEx lastGroup)
    {
      // A null archive context means no qualification, so link and per-segment events are
      // generated here.
      bool notQualificate = _archiveContext == null;
      bool isAccepted = lastGroup.IsAccepted;
      SmoothTrackEvent newEvent = new SmoothTrackEvent {ID = track.Guid, Track = track.TrackList, Accepted = isAccepted};

      GenerateEvent?.Invoke(newEvent, false);

      if (lastGroup.AllObjects != null)
      {
        foreach (var blob in lastGroup.AllObjects)
        {
          if (_blobTrackLinks.ContainsKey(blob.Blob.ID))
          {
            var movingObjectId = (Guid) _blobTrackLinks[blob.Blob.ID];
            // Each object link is removed once its track closes so the table does not grow.
            _blobTrackLinks.Remove(blob.Blob.ID);
            if (notQualificate)
              GenerateTrackLinkEvent(track.Guid, movingObjectId);
          }
        }

        // Runs only when lastGroup.AllObjects is not null, and only once UpdateSettings has
        // created the processors.
        if (_alertProcessors != null)
        {
          foreach (var processor in _alertProcessors)
          {
            processor.ProcessDeletedTrack(track, lastGroup);
          }
        }
      }

      if (notQualificate) // без - сами генерим события, каждый отрезок трека
      {
        // One event per pair of consecutive points; a track with fewer than two points yields
        // none.
        for (int i = 0; i < track.TrackList.Count - 1; i++)
        {
          TrackElementEvent newTrackElementEvent = new TrackElementEvent { ID = track.Guid };

          var currentElement = track.TrackList[i];
          var nextElement = track.TrackList[i + 1];

          // Важный момент - настройка для всех маркеров SetIdsTime должно быть установлено и равно = FirstTime - т.е. приоритетная метка - FirstTime
          // извне эту настройку подставлять уже не нужно
          newTrackElementEvent.FirstTime = currentElement.Blob.time;
          newTrackElementEvent.EventTime = DateTime.FromFileTimeUtc(currentElement.Blob.time); // без этого поиск не работает!!!
          newTrackElementEvent.XLib = currentElement.Blob.x;
          newTrackElementEvent.YLib = currentElement.Blob.y;
          newTrackElementEvent.WLib = currentElement.Blob.w;
          newTrackElementEvent.HLib = currentElement.Blob.h;
          newTrackElementEvent.XNextLib = nextElement.Blob.x;
          newTrackElementEvent.YNextLib = nextElement.Blob.y;
          newTrackElementEvent.WNextLib = nextElement.Blob.w;
          newTrackElementEvent.HNextLib = nextElement.Blob.h;

          GenerateEvent?.Invoke(newTrackElementEvent, false);
        }
      }
    }

    // Метод обработки обновленного трека - срабатывает при обновлении трека
    // Трек не закрыт - должны сйати события
    private void ProcessUpdatedTrack(OneTrackBuilder track)
    {
      TrackResolveEvent newEvent = new TrackResolveEvent {TrackGuid = track.Guid, Track = track};

      // Invoked without a null check, so a subscriber must exist before Process is called.
      GenerateEvent(newEvent, false);
    }

    public void UpdateSettings(ChannelSettings settings)
    {
      DetachAlertProcessors();

      TrackAlertZonesUpdateEvent newEvent = new TrackAlertZonesUpdateEvent {Settings = settings.Alerts};

      // Sent before the new processors are created, so subscribers see the zone update ahead of
      // any new alerts.
      ProcessAlertEvent(newEvent, false);

      _alertProcessors = AlertProcessorFactory.GetProcessors(settings, _channelGuid, _archiveContext);

      foreach (var processor in _alertProcessors)
      {
        processor.GenerateEvent += ProcessAlertEvent;
        processor.Start();
      }
    }

    private void ProcessAlertEvent(RawEvent externalEvent, bool generateAlarm)
    {
      GenerateEvent?.Invoke(externalEvent, generateAlarm);
    }

    public void RegisterBlobTrack(long id, Guid guid)
    {
      // Hashtable.Add throws if the id is already linked.
      _blobTrackLinks.Add(id, guid);
    }

    // Основной метод
    public void Process(RecogResult result)
    {
      // Emits a frame boundary when nothing has been processed for longer than the notifier
      // timeout, including frames with no groups.
      _frameNotifier.NotifyFrameProcessedIfDue();
      // Если есть результаты распознавания - то их нужно обработать
      if (result.Groups != null && result.Groups.Count > 0)
      {
        _frameNotifier.NotifyFrameStarted();
        // Цикл по всем найденным группам на кадре
        foreach (GroupDescriptionEx group in result.Groups)
        {
          // группа готова к закрытию
          if (group.IsFlagRaised(TrackFlagsBitIndex.Lost))
          {
            // Закрываем трек и получаем трек
            OneTrackBuilder justDeletedTrack = _trackBuilder.Delete(group);

            if (justDeletedTrack != null)
            {
              // если TrackBuilder вернул нам трек, то процессим трек 
              ProcessDeletedTrack(justDeletedTrack, group);
            }
          }
          else
          {
            // Добавляем информацию по группе - но трек пока не закрываем
            OneTrackBuilder updatedTrack = _trackBuilder.Add(group);

            // После того как трек добавлен в трек билдер - процессим трек
            ProcessUpdatedTrack(updatedTrack);

            // A lost track goes to ProcessLostTrack instead of Process.
            if (_alertProcessors != null)
            {
              foreach (var processor in _alertProcessors)
              {
                if (updatedTrack.IsLost)
                  processor.ProcessLostTrack(updatedTrack, group);
                else
                  processor.Process(updatedTrack);
              }
            }
          }
        }
      }

      // ProcessFrame is called on every frame, even when it has no groups.
      if (_alertProcessors != null)
      {
        foreach (var processor in _alertProcessors)
        {
          processor.ProcessFrame();
        }
      }
      _frameNotifier.NotifyFrameEnded();
    }
    
    public void Shutdown()
    {
      // The processor list is null until UpdateSettings has run.
      if (_alertProcessors != null)
      {
        foreach (var processor in _alertProcessors)
        {
          processor.OnAfterProcess();
        }
      }
      _frameNotifier.GenerateEvent -= ProcessAlertEvent;
        }
    }
