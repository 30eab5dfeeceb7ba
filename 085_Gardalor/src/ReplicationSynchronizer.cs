/*
 * Decides from a weekly schedule whether replication may run now and how far back and forward its
 * time range reaches. IsSyncDue asks IsReplicationTimeHours for the hours left in the schedule
 * window covering the current moment and treats any positive value as due. MinStartTime and
 * MaxEndTime are recomputed from the UTC clock on every read, while the schedule check uses local
 * time. The schedule supplies either one start time and duration shared by all days or a separate
 * pair for each day.
 */
using System;
using Gardalor.Config;
using Gardalor.NewArchive;

/// <summary>
/// Holds no mutable state of its own; every answer is computed from the stored schedule and the
/// clock at the moment of the read.
/// </summary>
class ReplicationSynchronizer
{
	private readonly ReplicationSheduler _replicationSheduler;
	private readonly IReplicationServerInfo _replicationServerInfo;

	public ReplicationSynchronizer(
		ReplicationSheduler replicationSheduler, 
		IReplicationServerInfo replicationServerInfoProvider)
	{
		_replicationServerInfo = replicationServerInfoProvider;
		// Keeps the object returned by ConfigCopier.Copy rather than the argument, and every later
		// schedule read goes through that stored instance.
		_replicationSheduler = ConfigCopier.Copy<ReplicationSheduler>(replicationSheduler);
	}

	public bool IsSyncDue
	{
		get
		{
			// Uses local time, so the weekday and time of day follow the machine's zone; zero or
			// negative hours mean not due.
			return IsReplicationTimeHours(DateTime.Now) > 0;
		}
	}

	public DateTime MinStartTime
	{
		// Example: with MaxDaysBeforeReplicationD of 7 the range starts exactly seven days before
		// the moment of the read.
		get { return DateTime.UtcNow.AddDays(-_replicationSheduler.MaxDaysBeforeReplicationD); }
	}

	public DateTime MaxEndTime
	{
		// Example: MinHoursAfterReplicationD of 2 ends the range two hours before now, leaving the
		// most recent two hours out.
		get { return DateTime.UtcNow.AddHours(-_replicationSheduler.MinHoursAfterReplicationD); }
	}

	/// <summary>
	/// Returns the hours remaining in the schedule window that covers the given time, or zero when
	/// none does. The value can be negative after today's window has ended, because that branch
	/// returns without checking where the window ends.
	/// </summary>
	private double IsReplicationTimeHours(DateTime time)
	{
		try
		{
			// An archive server is always due, before the active flag or any day flag is looked
			// at.
			if (_replicationServerInfo.IsArchiveServer)
				return 1;
			
			// An inactive schedule is never due on a replication server.
			if (_replicationSheduler.IsActive == false)
				return 0;

			// False means one shared StartTime and MaxDurationInHoursD apply to every enabled day;
			// true selects the numbered StartTimeN and MaxDurationInHoursDN pairs.
			if (_replicationSheduler.IsNotOneShedulerForAllDaysOfWeak == false)
			{
				// Each weekday first checks whether the previous day's window runs past midnight
				// into this morning, then whether today's own window has begun; the code treats
				// IsDay1 as Monday through IsDay7 as Sunday.
				switch (time.DayOfWeek)
				{
					// Monday looks back to the IsDay7 window, so a Sunday night run that crosses
					// midnight stays due on Monday morning.
					case DayOfWeek.Monday:
						// Carry-over applies only before today's start time, only when start plus
						// duration exceeds 24 hours, and only while the part past midnight is
						// still ahead. Example: start 22:00 with 4 hours gives 26, so at 01:00 the
						// remainder is 26 - 24 - 1 = 1 hour.
						if (_replicationSheduler.IsDay7
						    && time.TimeOfDay < _replicationSheduler.StartTime.TimeOfDay
						    && _replicationSheduler.StartTime.TimeOfDay.TotalHours + _replicationSheduler.MaxDurationInHoursD > 24
						    && ((_replicationSheduler.StartTime.TimeOfDay.TotalHours +
						         _replicationSheduler.MaxDurationInHoursD) - 24) - time.TimeOfDay.TotalHours > 0)
						{
							// Only the immediately previous day is consulted, so a duration
							// reaching past the following midnight is not carried into a second
							// day.
							return ((_replicationSheduler.StartTime.TimeOfDay.TotalHours +
							         _replicationSheduler.MaxDurationInHoursD) - 24) - time.TimeOfDay.TotalHours;
						}
						// Today's window counts from its start time onward; example: start 22:00
						// with 4 hours, at 23:00, returns 26 - 23 = 3 hours.
						if (_replicationSheduler.IsDay1
						    && _replicationSheduler.StartTime.TimeOfDay <= time.TimeOfDay)
						{
							// Example: start 08:00 with 2 hours, at 15:00, returns 10 - 15 = -5,
							// which IsSyncDue reads as not due; no later branch is tried.
							return (_replicationSheduler.StartTime.TimeOfDay.TotalHours +
							        _replicationSheduler.MaxDurationInHoursD) - time.TimeOfDay.TotalHours;
						}
						// Reached when neither window applies, for instance before today's start
						// with no carry-over, and it falls through to return zero.
						break;
					// Tuesday carries over Monday's IsDay1 window and then tests its own IsDay2
					// window, the same pattern shifted by one day.
					case DayOfWeek.Tuesday:
						if (_replicationSheduler.IsDay1
						    && time.TimeOfDay < _replicationSheduler.StartTime.TimeOfDay
						    && _replicationSheduler.StartTime.TimeOfDay.TotalHours + _replicationSheduler.MaxDurationInHoursD > 24
						    && ((_replicationSheduler.StartTime.TimeOfDay.TotalHours +
						         _replicationSheduler.MaxDurationInHoursD) - 24) - time.TimeOfDay.TotalHours > 0)
						{
							return ((_replicationSheduler.StartTime.TimeOfDay.TotalHours +
							         _replicationSheduler.MaxDurationInHoursD) - 24) - time.TimeOfDay.TotalHours;
						}
						if (_replicationSheduler.IsDay2
						    && _replicationSheduler.StartTime.TimeOfDay <= time.TimeOfDay)
						{
							return (_replicationSheduler.StartTime.TimeOfDay.TotalHours +
							        _replicationSheduler.MaxDurationInHoursD) - time.TimeOfDay.TotalHours;
						}
						break;
					case DayOfWeek.Wednesday:
						if (_replicationSheduler.IsDay2
						    && time.TimeOfDay < _replicationSheduler.StartTime.TimeOfDay
						    && _replicationSheduler.StartTime.TimeOfDay.TotalHours + _replicationSheduler.MaxDurationInHoursD > 24
						    && ((_replicationSheduler.StartTime.TimeOfDay.TotalHours +
						         _replicationSheduler.MaxDurationInHoursD) - 24) - time.TimeOfDay.TotalHours > 0)
						{
							return ((_replicationSheduler.StartTime.TimeOfDay.TotalHours +
							         _replicationSheduler.MaxDurationInHoursD) - 24) - time.TimeOfDay.TotalHours;
						}
						if (_replicationSheduler.IsDay3
						    && _replicationSheduler.StartTime.TimeOfDay <= time.TimeOfDay)
						{
							return (_replicationSheduler.StartTime.TimeOfDay.TotalHours +
							        _replicationSheduler.MaxDurationInHoursD) - time.TimeOfDay.TotalHours;
						}
						break;
					case DayOfWeek.Thursday:
						if (_replicationSheduler.IsDay3
						    && time.TimeOfDay < _replicationSheduler.StartTime.TimeOfDay
						    && _replicationSheduler.StartTime.TimeOfDay.TotalHours + _replicationSheduler.MaxDurationInHoursD > 24
						    && ((_replicationSheduler.StartTime.TimeOfDay.TotalHours +
						         _replicationSheduler.MaxDurationInHoursD) - 24) - time.TimeOfDay.TotalHours > 0)
						{
							return ((_replicationSheduler.StartTime.TimeOfDay.TotalHours +
							         _replicationSheduler.MaxDurationInHoursD) - 24) - time.TimeOfDay.TotalHours;
						}
						if (_replicationSheduler.IsDay4
						    && _replicationSheduler.StartTime.TimeOfDay <= time.TimeOfDay)
						{
							return (_replicationSheduler.StartTime.TimeOfDay.TotalHours +
							        _replicationSheduler.MaxDurationInHoursD) - time.TimeOfDay.TotalHours;
						}
						break;
					case DayOfWeek.Friday:
						if (_replicationSheduler.IsDay4
						    && time.TimeOfDay < _replicationSheduler.StartTime.TimeOfDay
						    && _replicationSheduler.StartTime.TimeOfDay.TotalHours + _replicationSheduler.MaxDurationInHoursD > 24
						    && ((_replicationSheduler.StartTime.TimeOfDay.TotalHours +
						         _replicationSheduler.MaxDurationInHoursD) - 24) - time.TimeOfDay.TotalHours > 0)
						{
							return ((_replicationSheduler.StartTime.TimeOfDay.TotalHours +
							         _replicationSheduler.MaxDurationInHoursD) - 24) - time.TimeOfDay.TotalHours;
						}
						if (_replicationSheduler.IsDay5
						    && _replicationSheduler.StartTime.TimeOfDay <= time.TimeOfDay)
						{
							return (_replicationSheduler.StartTime.TimeOfDay.TotalHours +
							        _replicationSheduler.MaxDurationInHoursD) - time.TimeOfDay.TotalHours;
						}
						break;
					case DayOfWeek.Saturday:
						if (_replicationSheduler.IsDay5
						    && time.TimeOfDay < _replicationSheduler.StartTime.TimeOfDay
						    && _replicationSheduler.StartTime.TimeOfDay.TotalHours + _replicationSheduler.MaxDurationInHoursD > 24
						    && ((_replicationSheduler.StartTime.TimeOfDay.TotalHours +
						         _replicationSheduler.MaxDurationInHoursD) - 24) - time.TimeOfDay.TotalHours > 0)
						{
							return ((_replicationSheduler.StartTime.TimeOfDay.TotalHours +
							         _replicationSheduler.MaxDurationInHoursD) - 24) - time.TimeOfDay.TotalHours;
						}
						if (_replicationSheduler.IsDay6
						    && _replicationSheduler.StartTime.TimeOfDay <= time.TimeOfDay)
						{
							return (_replicationSheduler.StartTime.TimeOfDay.TotalHours +
							        _replicationSheduler.MaxDurationInHoursD) - time.TimeOfDay.TotalHours;
						}
						break;
					// Sunday carries over Saturday's IsDay6 window and tests IsDay7, which Monday
					// in turn looks back to, closing the week.
					case DayOfWeek.Sunday:
						if (_replicationSheduler.IsDay6
						    && time.TimeOfDay < _replicationSheduler.StartTime.TimeOfDay
						    && _replicationSheduler.StartTime.TimeOfDay.TotalHours + _replicationSheduler.MaxDurationInHoursD > 24
						    && ((_replicationSheduler.StartTime.TimeOfDay.TotalHours +
						         _replicationSheduler.MaxDurationInHoursD) - 24) - time.TimeOfDay.TotalHours > 0)
						{
							return ((_replicationSheduler.StartTime.TimeOfDay.TotalHours +
							         _replicationSheduler.MaxDurationInHoursD) - 24) - time.TimeOfDay.TotalHours;
						}
						if (_replicationSheduler.IsDay7
						    && _replicationSheduler.StartTime.TimeOfDay <= time.TimeOfDay)
						{
							return (_replicationSheduler.StartTime.TimeOfDay.TotalHours +
							        _replicationSheduler.MaxDurationInHoursD) - time.TimeOfDay.TotalHours;
						}
						break;
				}
			}
			else
			{
				// Per-day mode runs the same two checks, but the carry-over uses the previous
				// day's start and duration while today's check uses today's pair.
				switch (time.DayOfWeek)
				{
					case DayOfWeek.Monday:
						// Example: StartTime7 at 23:00 with MaxDurationInHoursD7 of 3 ends at 26,
						// so Monday at 01:30 is due with 0.5 hours left even if IsDay1 is off.
						if (_replicationSheduler.IsDay7
						    && time.TimeOfDay < _replicationSheduler.StartTime7.TimeOfDay
						    && _replicationSheduler.StartTime7.TimeOfDay.TotalHours +
						    _replicationSheduler.MaxDurationInHoursD7 > 24
						    && ((_replicationSheduler.StartTime7.TimeOfDay.TotalHours +
						         _replicationSheduler.MaxDurationInHoursD7) - 24) - time.TimeOfDay.TotalHours > 0)
						{
							return ((_replicationSheduler.StartTime7.TimeOfDay.TotalHours +
							         _replicationSheduler.MaxDurationInHoursD7) - 24) - time.TimeOfDay.TotalHours;
						}
						// Today's test reads StartTime1 and MaxDurationInHoursD1, independent of
						// the Sunday values used just above.
						if (_replicationSheduler.IsDay1
						    && _replicationSheduler.StartTime1.TimeOfDay <= time.TimeOfDay)
						{
							return (_replicationSheduler.StartTime1.TimeOfDay.TotalHours +
							        _replicationSheduler.MaxDurationInHoursD1) - time.TimeOfDay.TotalHours;
						}
						break;
					case DayOfWeek.Tuesday:
						if (_replicationSheduler.IsDay1
						    && time.TimeOfDay < _replicationSheduler.StartTime1.TimeOfDay
						    && _replicationSheduler.StartTime1.TimeOfDay.TotalHours +
						    _replicationSheduler.MaxDurationInHoursD1 > 24
						    && ((_replicationSheduler.StartTime1.TimeOfDay.TotalHours +
						         _replicationSheduler.MaxDurationInHoursD1) - 24) - time.TimeOfDay.TotalHours > 0)
						{
							return ((_replicationSheduler.StartTime1.TimeOfDay.TotalHours +
							         _replicationSheduler.MaxDurationInHoursD1) - 24) - time.TimeOfDay.TotalHours;
						}
						if (_replicationSheduler.IsDay2
						    && _replicationSheduler.StartTime2.TimeOfDay <= time.TimeOfDay)
						{
							return (_replicationSheduler.StartTime2.TimeOfDay.TotalHours +
							        _replicationSheduler.MaxDurationInHoursD2) - time.TimeOfDay.TotalHours;
						}
						break;
					case DayOfWeek.Wednesday:
						if (_replicationSheduler.IsDay2
						    && time.TimeOfDay < _replicationSheduler.StartTime2.TimeOfDay
						    && _replicationSheduler.StartTime2.TimeOfDay.TotalHours +
						    _replicationSheduler.MaxDurationInHoursD2 > 24
						    && ((_replicationSheduler.StartTime2.TimeOfDay.TotalHours +
						         _replicationSheduler.MaxDurationInHoursD2) - 24) - time.TimeOfDay.TotalHours > 0)
						{
							return ((_replicationSheduler.StartTime2.TimeOfDay.TotalHours +
							         _replicationSheduler.MaxDurationInHoursD2) - 24) - time.TimeOfDay.TotalHours;
						}
						if (_replicationSheduler.IsDay3
						    && _replicationSheduler.StartTime3.TimeOfDay <= time.TimeOfDay)
						{
							return (_replicationSheduler.StartTime3.TimeOfDay.TotalHours +
							        _replicationSheduler.MaxDurationInHoursD3) - time.TimeOfDay.TotalHours;
						}
						break;
					case DayOfWeek.Thursday:
						if (_replicationSheduler.IsDay3
						    && time.TimeOfDay < _replicationSheduler.StartTime3.TimeOfDay
						    && _replicationSheduler.StartTime3.TimeOfDay.TotalHours +
						    _replicationSheduler.MaxDurationInHoursD3 > 24
						    && ((_replicationSheduler.StartTime3.TimeOfDay.TotalHours +
						         _replicationSheduler.MaxDurationInHoursD3) - 24) - time.TimeOfDay.TotalHours > 0)
						{
							return ((_replicationSheduler.StartTime3.TimeOfDay.TotalHours +
							         _replicationSheduler.MaxDurationInHoursD3) - 24) - time.TimeOfDay.TotalHours;
						}
						if (_replicationSheduler.IsDay4
						    && _replicationSheduler.StartTime4.TimeOfDay <= time.TimeOfDay)
						{
							return (_replicationSheduler.StartTime4.TimeOfDay.TotalHours +
							        _replicationSheduler.MaxDurationInHoursD4) - time.TimeOfDay.TotalHours;
						}
						break;
					case DayOfWeek.Friday:
						if (_replicationSheduler.IsDay4
						    && time.TimeOfDay < _replicationSheduler.StartTime4.TimeOfDay
						    && _replicationSheduler.StartTime4.TimeOfDay.TotalHours +
						    _replicationSheduler.MaxDurationInHoursD4 > 24
						    && ((_replicationSheduler.StartTime4.TimeOfDay.TotalHours +
						         _replicationSheduler.MaxDurationInHoursD4) - 24) - time.TimeOfDay.TotalHours > 0)
						{
							return ((_replicationSheduler.StartTime4.TimeOfDay.TotalHours +
							         _replicationSheduler.MaxDurationInHoursD4) - 24) - time.TimeOfDay.TotalHours;
						}
						if (_replicationSheduler.IsDay5
						    && _replicationSheduler.StartTime5.TimeOfDay <= time.TimeOfDay)
						{
							return (_replicationSheduler.StartTime5.TimeOfDay.TotalHours +
							        _replicationSheduler.MaxDurationInHoursD5) - time.TimeOfDay.TotalHours;
						}
						break;
					case DayOfWeek.Saturday:
						if (_replicationSheduler.IsDay5
						    && time.TimeOfDay < _replicationSheduler.StartTime5.TimeOfDay
						    && _replicationSheduler.StartTime5.TimeOfDay.TotalHours +
						    _replicationSheduler.MaxDurationInHoursD5 > 24
						    && ((_replicationSheduler.StartTime5.TimeOfDay.TotalHours +
						         _replicationSheduler.MaxDurationInHoursD5) - 24) - time.TimeOfDay.TotalHours > 0)
						{
							return ((_replicationSheduler.StartTime5.TimeOfDay.TotalHours +
							         _replicationSheduler.MaxDurationInHoursD5) - 24) - time.TimeOfDay.TotalHours;
						}
						if (_replicationSheduler.IsDay6
						    && _replicationSheduler.StartTime6.TimeOfDay <= time.TimeOfDay)
						{
							return (_replicationSheduler.StartTime6.TimeOfDay.TotalHours +
							        _replicationSheduler.MaxDurationInHoursD6) - time.TimeOfDay.TotalHours;
						}
						break;
					case DayOfWeek.Sunday:
						// Sunday carries over the Saturday pair and then checks the StartTime7
						// pair, which Monday reads again for its own carry-over.
						if (_replicationSheduler.IsDay6
						    && time.TimeOfDay < _replicationSheduler.StartTime6.TimeOfDay
						    && _replicationSheduler.StartTime6.TimeOfDay.TotalHours +
						    _replicationSheduler.MaxDurationInHoursD6 > 24
						    && ((_replicationSheduler.StartTime6.TimeOfDay.TotalHours +
						         _replicationSheduler.MaxDurationInHoursD6) - 24) - time.TimeOfDay.TotalHours > 0)
						{
							return ((_replicationSheduler.StartTime6.TimeOfDay.TotalHours +
							         _replicationSheduler.MaxDurationInHoursD6) - 24) - time.TimeOfDay.TotalHours;
						}
						if (_replicationSheduler.IsDay7
						    && _replicationSheduler.StartTime7.TimeOfDay <= time.TimeOfDay)
						{
							return (_replicationSheduler.StartTime7.TimeOfDay.TotalHours +
							        _replicationSheduler.MaxDurationInHoursD7) - time.TimeOfDay.TotalHours;
						}
						break;
				}
			}

			// No enabled window covers the time; this includes days whose flag is off and times
			// before today's start with no carry-over.
			return 0;
		}
		catch (Exception e)
		{
			// Any failure while reading the schedule is wrapped, so IsSyncDue callers see
			// ArchiveExternalSyncException with the original exception inside.
			throw new ArchiveExternalSyncException("Ошибка при опеределении необходимости репликации.", e);
		}
	}
}
