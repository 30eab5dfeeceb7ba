/*
 * Matches each tracked face's index against stored indexes and raises EventFired with a
 * FaceDetectedNotifyEvent that carries the compressed index. A match is enriched with the person
 * record, the person's group names and an intercept flag. An unmatched face gets a fresh id and no
 * personal data. Repeat events for one person are held back using _lastDetectedMap, the tick of
 * each person's last raised event, which CleanupRecentDetections prunes at most once per
 * CleanupInterval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using FaceRecognition;
using FaceRecognition.Common;
using FaceRecognition.Events;
using FaceRecognition.Settings;

internal class FaceIndexProcessor : IDisposable
{
	private const int DetectionRepeatTimeout = 3000;

	private const int CleanupInterval = 10000;

	private readonly IFaceIndexStorage _sender;

	private readonly IIndexSerializer _compresser;

	private readonly IFaceDatabaseProvider _db;

	private readonly double _threshold;

	public event Gardalor.Action_.GenerateEventDelegate EventFired;

	/// <summary>
	/// Start tick of the cleanup throttle, set at construction and passed by ref so
	/// TickTimeout.ExpireAndRestart can restart it.
	/// </summary>
	private int? _cleanerTimer = Environment.TickCount;

	/// <summary>
	/// Person id to the Environment.TickCount at which that person's last event was raised; only
	/// matched persons are stored.
	/// </summary>
	private readonly Dictionary<Guid, int> _lastDetectedMap = new Dictionary<Guid, int>();

	public FaceIndexProcessor(IFaceIndexStorage sender, IIndexSerializer compresser, IFaceDatabaseProvider db, FaceSettings faceSettings)
	{
		_sender = sender;
		_compresser = compresser;
		_db = db;
		// The threshold is read once here, so later changes to the settings object are not seen.
		_threshold = faceSettings.ChannelSettings.Threshold;
	}

	public void Dispose()
	{
		this.EventFired = null;
	}

	public void ProcessFaceIndex(TrackedFace res)
	{
		try
		{
			Guid personId;
			LogManager.LogDebug("Начинаем обработку индекса лица.");
			if (_sender.TryFindMatch(res.Index, _threshold, out personId))
			{
				LogManager.LogDebug("Лицо распознано.");
				// Linear scan over all records; null when the index storage knows an id the
				// database does not, and then no event is raised.
				FaceRecord personData = _db.GetRecords().FirstOrDefault((FaceRecord item) => item.Id == personId);
				if (personData == null)
				{
					LogManager.LogDebug("Лицо не найдено в базе данных. Завершаем обработку индекса.");
				}
				else
				{
					// Returning here does not refresh the stored tick, so the window counts from
					// the last raised event: after an event at tick 0, detections at 1000 and 2500
					// are dropped, and one at 3100 fires if IsTimedOut treats 3100 ms as past
					// 3000.
					if (_lastDetectedMap.ContainsKey(personId) && !TickTimeout.IsTimedOut(_lastDetectedMap[personId], DetectionRepeatTimeout))
					{
						return;
					}
					// The tick is stored before compression and raising, so if either throws, the
					// person is still suppressed for the window.
					_lastDetectedMap[personId] = Environment.TickCount;
					// Keeps the database groups whose Id appears in the person's own group list,
					// in the order GetGroups returns them.
					List<FaceGroup> facesGroups = _db.GetGroups().Where((FaceGroup t) => personData.Groups.Any((FaceGroup h) => h.Id == t.Id)).ToList();
					bool intercepted = false;
					string groups = string.Empty;
					// Builds a comma-separated name list, for example A and B give "A, B";
					// intercepted becomes true if any of the groups has Intercept set.
					int i = 0;
					foreach (FaceGroup faceGroups in facesGroups)
					{
						if (i++ != 0)
						{
							groups += ", ";
						}
						groups += faceGroups.Name;
						if (faceGroups.Intercept)
						{
							intercepted = true;
						}
					}
					byte[] compressedRecord = _compresser.Compress(res.Index).Bytes;
					FaceDetectedNotifyEvent evt = new FaceDetectedNotifyEvent(res.Timestamp, personData.Id, personData.ExternalId, true, personData.LastName, personData.FirstName, personData.Patronymic, groups, personData.AdditionalInfo, res.FaceRect, compressedRecord, 0, 0, default(FaceGender), null, default(FaceEmotion), 0, Guid.Empty, false, false);
					this.EventFired?.Invoke(evt, intercepted);
					LogManager.LogDebug("Событие о распознавание лица отправлено.");
				}
			}
			else
			{
				LogManager.LogDebug("Лицо не распознано.");
				// A new id on every call, so the same unknown face yields different ids and is
				// never throttled.
				Guid faceId = Guid.NewGuid();
				byte[] compressedRecord2 = _compresser.Compress(res.Index).Bytes;
				this.EventFired?.Invoke(new FaceDetectedNotifyEvent(res.Timestamp, faceId, null, false, null, null, null, null, null, res.FaceRect, compressedRecord2, 0, 0, default(FaceGender), null, default(FaceEmotion), 0, Guid.Empty, false, false), false);
				LogManager.LogDebug("События о детекции лица отправлены.");
			}
		}
		catch (Exception ex)
		{
			// Errors are logged and swallowed, so the caller never sees a failed frame.
			LogManager.LogException(ex, "Ошибка при обработке индекса лица.");
		}
	}

	public void CleanupRecentDetections()
	{
		// The && short-circuit skips ExpireAndRestart while the map is empty, so the throttle
		// timer is not restarted then.
		if (_lastDetectedMap.Count != 0 && TickTimeout.ExpireAndRestart(ref _cleanerTimer, CleanupInterval))
		{
			// Keys are collected first because removing from a Dictionary while enumerating it
			// throws InvalidOperationException.
			List<Guid> toRemove = new List<Guid>();
			foreach (KeyValuePair<Guid, int> item in _lastDetectedMap)
			{
				if (TickTimeout.IsTimedOut(item.Value, DetectionRepeatTimeout))
				{
					toRemove.Add(item.Key);
				}
			}
			foreach (Guid key in toRemove)
			{
				_lastDetectedMap.Remove(key);
			}
		}
	}
}
