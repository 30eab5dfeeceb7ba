/*
 * Builds and opens HTTP archive playback for a recorder and walks the device's search.cgi tree
 * (years, then months, days, hours and minutes) to find recorded minutes. TryOpenStream composes a
 * playback.cgi path from the archive parameters and, if opening fails, clamps the start time into
 * the range found by GetMinFragmentsTime and GetMaxFragmentsTime and tries once more. The static
 * search methods pass one shared set of request, response and stream references through every
 * level query, and the caller closes the last response afterwards. Each search checks a 90-second
 * budget between queries and turns any exception into a null result. When no direction is given,
 * the stream pauses itself after its first video frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using System.IO;
using System.Net;
using Gardalor.IpDevices.Video.IpCameraCommon;
using Gardalor.Messages;
using Basic.Streams;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public class ArchiveStreamProvider : SubStreamProviderBase
{
	/// <summary>
	/// Set by BuildPlaybackUrl when the archive parameters give no direction; ProcessVideoFrame
	/// consumes it to pause after the first frame.
	/// </summary>
	protected bool SeekPending;
	/// <summary>
	/// Holds the same parameters handed to the base class, kept with their archive-specific type so
	/// start time, speed and direction can be read.
	/// </summary>
	protected Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters archiveSubParams;

	public ArchiveStreamProvider (ConnectionParameters conParams, ArchiveSubStreamParameters subParams): base(conParams, subParams)
	{
		archiveSubParams = subParams;
	}

	/// <summary>
	/// Sets requestPath to a playback.cgi request; with adjustToArchive false it uses the requested
	/// start time as is, with true it first queries the device and moves the start into the
	/// recorded range.
	/// </summary>
	protected virtual void BuildPlaybackUrl (bool adjustToArchive)
	{
		// Speed starts at 1 and changes only when a direction is set, so a seek-only request
		// (Forward null) always plays at speed 1.
		int speed = 1;
		DateTime startTime = archiveSubParams.StartTime;
		if (archiveSubParams.Forward != null) {
			// Requested speed is bucketed into device steps: up to 5 gives 1, 6 to 9 gives 2, 10
			// to 14 gives 4, 15 and above gives 8; for example Speed 12 gives 4, and with Forward
			// false the value sent is -4.
			if (archiveSubParams.Speed > 5) {
				if (archiveSubParams.Speed < 10) {
					speed = 2;
				} else if (archiveSubParams.Speed < 15) {
					speed = 4;
				} else {
					speed = 8;
				}
			}
			if (archiveSubParams.Forward == false) {
				speed = -speed;
			}
		} else {
			SeekPending = true;
		}
		System.Net.HttpWebRequest request = null;
		System.Net.HttpWebResponse response = null;
		System.IO.Stream stream = null;
		if (adjustToArchive) {
			DateTime? maxTime;
			// Null bounds make this return the latest recorded minute on the device, or null if
			// nothing is found or the search fails.
			maxTime = GetMaxFragmentsTime (conParams, null, null, ref request, ref response, ref stream);
			// The minimum is only queried when the start is not past the latest recording; a start
			// later than the maximum is moved back to it and the earliest recording is never
			// fetched.
			if (maxTime != null && startTime > maxTime) {
				startTime = maxTime.Value;
			} else {
				DateTime? minTime;
				minTime = GetMinFragmentsTime (conParams, null, null, ref request, ref response, ref stream);
				if (minTime != null && startTime < minTime) {
					startTime = minTime.Value;
				} else if (minTime == null) {
					startTime = new DateTime (2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
				}
			}
			// Closes whatever response the last search query left open; a failure while closing is
			// logged and ignored so the path is still built.
			try {
				if (response != null) {
					response.Close ();
				}
			} catch (Exception ex) {
				Logger.LogException (ex, "fdsidfifdkfdk");
			}
		}
		// The start time is sent in local time as 14 digits (year down to seconds) followed by a
		// literal "000"; a negative Speed requests backward playback.
		requestPath = string.Format ("/playback.cgi?Time={0}000&Speed={1}&",
			startTime.ToLocalTime ().ToString ("yyyyMMddHHmmss"), speed);
	}

	/// <summary>
	/// Reads the host and port (default 7000) from the connection address, then tries the requested
	/// start time first and only falls back to an archive-clamped start if the base open fails, so
	/// the extra range search costs requests only on failure.
	/// </summary>
	protected override bool TryOpenStream ()
	{
		cameraHost = NetworkAddressHelper.GetAddressPart (conParams.Address,
			Basic.Utils.Network.AddressPart.HostName, conParams.Address);
		cameraHttpPort = int.Parse (NetworkAddressHelper.GetAddressPart (conParams.Address,
			Basic.Utils.Network.AddressPart.Port, "7000"));
		BuildPlaybackUrl (false);
		bool b = base.TryOpenStream ();
		if (!b) {
			// The second attempt reuses the same host and port and differs only in the clamped
			// start time inside requestPath.
			BuildPlaybackUrl (true);
			b = base.TryOpenStream ();
		}
		return b;
	}

	/// <summary>
	/// After the base handling runs, an EndOfArchiveException is always thrown, so callers learn
	/// that playback ran past the recordings by catching it.
	/// </summary>
	protected override void HandleEndOfArchive ()
	{
		base.HandleEndOfArchive ();
		throw new Basic.Exceptions.EndOfArchiveException ("Нет фрагментов для воспроизведения");
	}

	/// <summary>
	/// Depth-first search for the first recorded minute in list order, descending year, month, day,
	/// hour and minute and returning at the first minute found for the channel, as a UTC time built
	/// from the local components. Lower bounds from absMinTime apply at a level only while every
	/// higher level equals absMinTime's local parts. Returns null when nothing is found, when 90
	/// seconds pass, or on any exception.
	/// </summary>
	public DateTime? GetMinFragmentsTime (ConnectionParameters conParams, DateTime? absMinTime, DateTime? absMaxTime,
		ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref System.IO.Stream responseStream)
	{
		try {
			int chNum = conParams.ChannelNum;
			// Multi-channel servers get a zero-based channel index (ChannelNum minus 1, never
			// below 0); the level queries then match channel tags equal to chNum + 1. Other
			// servers pass ChannelNum unchanged.
			if (conParams.IsMultiChannelServer) {
				chNum--;
				if (chNum < 0) {
					chNum = 0;
				}
			}

			// Environment.TickCount is in milliseconds; the difference against this value is
			// checked before each device query, so the 90000 limit is 90 seconds of elapsed search
			// time.
			int tc = Environment.TickCount;

			List<int> years = GetArchiveYears (conParams, ref getRequest, ref getResponse, ref responseStream);
			int yearNum = -1;
			if (years != null && years.Count > 0) {
				for (int i = 0; i < years.Count; i++) {
					yearNum = years [i];
					// Years of zero or below are skipped, although GetArchiveYears only returns
					// positive values.
					if (yearNum > 0) {
						if (absMinTime != null) {
							if (yearNum < absMinTime.Value.ToLocalTime ().Year) {
								continue;
							}
						}

						if (Environment.TickCount - tc > 90000) {
							throw new Exception ("Поиск длился более 90 секунд. Прерываем поиск.");
						}

						List<int> months = GetArchiveMonths (conParams, yearNum, ref getRequest, ref getResponse, ref responseStream);
						if (months != null && months.Count > 0) {
							{
								int monthNum;
								for (int j = 0; j < months.Count; j++) {
									monthNum = months [j];
									if (absMinTime != null) {
										// The month bound applies only in absMinTime's own year;
										// in later years every month is searched.
										if (yearNum == absMinTime.Value.ToLocalTime ().Year) {
											if (monthNum < absMinTime.Value.ToLocalTime ().Month) {
												continue;
											}
										}
									}

									if (Environment.TickCount - tc > 90000) {
										throw new Exception ("Поиск длился более 90 секунд. Прерываем поиск.");
									}

									List<int> days = GetArchiveDays (conParams, yearNum, monthNum, chNum, ref getRequest, ref getResponse, ref responseStream);
									// A day with no matching hours or minutes simply falls through
									// to the next day, so the search keeps descending until some
									// branch yields a minute or every list is exhausted.
									if (days != null && days.Count > 0) {
										{
											int dayNum;
											for (int k = 0; k < days.Count; k++) {
												dayNum = days [k];
												if (absMinTime != null) {
													if (yearNum == absMinTime.Value.ToLocalTime ().Year) {
														if (monthNum == absMinTime.Value.ToLocalTime ().Month) {
															if (dayNum < absMinTime.Value.ToLocalTime ().Day) {
																continue;
															}
														}
													}
												}

												if (Environment.TickCount - tc > 90000) {
													throw new Exception ("Поиск длился более 90 секунд. Прерываем поиск.");
												}

												List<int> hours = GetArchiveHours (conParams, yearNum, monthNum, dayNum, chNum, ref getRequest, ref getResponse, ref responseStream);
												if (hours != null && hours.Count > 0) {
													{
														int hourNum;
														for (int m = 0; m < hours.Count; m++) {
															hourNum = hours [m];
															if (absMinTime != null) {
																if (yearNum == absMinTime.Value.ToLocalTime ().Year) {
																	if (monthNum == absMinTime.Value.ToLocalTime ().Month) {
																		if (dayNum == absMinTime.Value.ToLocalTime ().Day) {
																			if (hourNum < absMinTime.Value.ToLocalTime ().Hour) {
																				continue;
																			}
																		}
																	}
																}
															}

															if (Environment.TickCount - tc > 90000) {
																throw new Exception ("Поиск длился более 90 секунд. Прерываем поиск.");
															}

															List<int> minutes = GetArchiveMinutes (conParams, yearNum, monthNum, dayNum, hourNum, chNum, ref getRequest, ref getResponse, ref responseStream);
															if (minutes != null && minutes.Count > 0) {
																int minuteNum = -1;
																// The loop body returns at once, so only the first
																// listed minute of the first hour that has any is
																// used; seconds are always zero.
																for (int l = 0; l < minutes.Count; l++) {
																	minuteNum = minutes [l];
																	return new DateTime (yearNum, monthNum, dayNum, hourNum, minuteNum, 0, DateTimeKind.Local).ToUniversalTime ();
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		} catch (System.Threading.ThreadAbortException ex) {
			Logger.LogMessage (ex.Message + " get min fragments pinetron");
		} catch (Exception ex) {
			Logger.LogMessage (ex.Message + " get min fragments pinetron");
		}
		return null;
	}

	/// <summary>
	/// Mirror of GetMinFragmentsTime: each list returned by a level query is reversed in place and
	/// walked from its last entry, skipping entries after absMaxTime while higher levels equal its
	/// local parts, and the first minute reached is returned as UTC. It is static so it can be
	/// called without a provider instance; returns null on no result, timeout or any exception.
	/// </summary>
	public static DateTime? GetMaxFragmentsTime (ConnectionParameters conParams, DateTime? absMinTime, DateTime? absMaxTime,
		ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref System.IO.Stream responseStream)
	{
		try {
			int chNum = conParams.ChannelNum;
			if (conParams.IsMultiChannelServer) {
				chNum--;
				if (chNum < 0) {
					chNum = 0;
				}
			}

			int tc = Environment.TickCount;

			List<int> years = GetArchiveYears (conParams, ref getRequest, ref getResponse, ref responseStream);
			if (years != null && years.Count > 0) {
				// Reversing mutates the fresh list from GetArchiveYears, so the search starts from
				// the year the device listed last.
				years.Reverse ();
				{
					int yearNum;
					for (int i = 0; i < years.Count; i++) {
						yearNum = years [i];
						if (yearNum > 0) {
							if (absMaxTime != null) {
								if (yearNum > absMaxTime.Value.ToLocalTime ().Year) {
									continue;
								}
							}

							if (Environment.TickCount - tc > 90000) {
								throw new Exception ("Поиск длился более 90 секунд. Прерываем поиск.");
							}

							List<int> months = GetArchiveMonths (conParams, yearNum, ref getRequest, ref getResponse, ref responseStream);
							if (months != null && months.Count > 0) {
								months.Reverse ();
								{
									int monthNum;
									for (int j = 0; j < months.Count; j++) {
										monthNum = months [j];
										if (absMaxTime != null) {
											if (yearNum == absMaxTime.Value.ToLocalTime ().Year) {
												if (monthNum > absMaxTime.Value.ToLocalTime ().Month) {
													continue;
												}
											}
										}

										if (Environment.TickCount - tc > 90000) {
											throw new Exception ("Поиск длился более 90 секунд. Прерываем поиск.");
										}

										List<int> days = GetArchiveDays (conParams, yearNum, monthNum, chNum,
											                ref getRequest, ref getResponse, ref responseStream);
										if (days != null && days.Count > 0) {
											days.Reverse ();
											{
												int dayNum;
												for (int k = 0; k < days.Count; k++) {
													dayNum = days [k];
													if (absMaxTime != null) {
														if (yearNum == absMaxTime.Value.ToLocalTime ().Year) {
															if (monthNum == absMaxTime.Value.ToLocalTime ().Month) {
																if (dayNum > absMaxTime.Value.ToLocalTime ().Day) {
																	continue;
																}
															}
														}
													}

													if (Environment.TickCount - tc > 90000) {
														throw new Exception ("Поиск длился более 90 секунд. Прерываем поиск.");
													}

													List<int> hours = GetArchiveHours (conParams, yearNum, monthNum, dayNum, chNum, ref getRequest, ref getResponse, ref responseStream);
													if (hours != null && hours.Count > 0) {
														hours.Reverse ();
														{
															// hourNum is overwritten on every iteration before
															// use, so the -1 start value is never passed to
															// GetArchiveMinutes.
															int hourNum = -1;
															for (int m = 0; m < hours.Count; m++) {
																hourNum = hours [m];
																if (absMaxTime != null) {
																	if (yearNum == absMaxTime.Value.ToLocalTime ().Year) {
																		if (monthNum == absMaxTime.Value.ToLocalTime ().Month) {
																			if (dayNum == absMaxTime.Value.ToLocalTime ().Day) {
																				if (hourNum > absMaxTime.Value.ToLocalTime ().Hour) {
																					continue;
																				}
																			}
																		}
																	}
																}

																if (Environment.TickCount - tc > 90000) {
																	throw new Exception ("Поиск длился более 90 секунд. Прерываем поиск.");
																}

																List<int> minutes = GetArchiveMinutes (conParams, yearNum, monthNum, dayNum, hourNum, chNum, ref getRequest, ref getResponse, ref responseStream);
																if (minutes != null && minutes.Count > 0) {
																	// After the reversal the first minute visited is the
																	// last one the device listed for that hour, and the
																	// loop returns on it.
																	minutes.Reverse ();
																	{
																		int minuteNum;
																		for (int l = 0; l < minutes.Count; l++) {
																			minuteNum = minutes [l];
																			return new DateTime (yearNum, monthNum, dayNum, hourNum, minuteNum, 0, DateTimeKind.Local).ToUniversalTime ();
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		} catch (System.Threading.ThreadAbortException ex) {
			Logger.LogMessage (ex.Message + " get max fragments pinetron");
		} catch (Exception ex) {
			Logger.LogMessage (ex.Message + " get max fragments pinetron");
		}
		return null;
	}

	/// <summary>
	/// Collects every recorded minute between startTime and endTime, inclusive at minute
	/// resolution, as one-minute fragments. Both bounds are converted to local time because the
	/// device lists local components; each level entry is kept only if it lies within the bounds
	/// when the higher levels equal the bounds' parts. Example: start 10:58 and end 11:01 on one
	/// day yields minutes 58 and 59 of hour 10 and minutes 0 and 1 of hour 11, four fragments.
	/// Returns an empty list if nothing matches and null on timeout or any exception.
	/// </summary>
	public static List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> GetArchiveFragments (ConnectionParameters conParams,
		DateTime startTime, DateTime endTime)
	{
		int chNum = conParams.ChannelNum;
		if (conParams.IsMultiChannelServer) {
			chNum--;
			if (chNum < 0) {
				chNum = 0;
			}
		}

		int tc = Environment.TickCount;

		List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> fragments = new List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> ();

		// These three references are passed by ref through every level query, and the response
		// left in getResponse is closed on both the success and error paths below.
		HttpWebRequest getRequest = null;
		HttpWebResponse getResponse = null;
		System.IO.Stream responseStream = null;

		try {
			NetworkCredential netCredentials = new NetworkCredential (
				                                   conParams.Login, conParams.Password);

			startTime = startTime.ToLocalTime ();
			endTime = endTime.ToLocalTime ();

			List<int> years = GetArchiveYears (conParams, ref getRequest, ref getResponse, ref responseStream);
			int yearNum = -1;
			if (years != null && years.Count > 0) {
				for (int i = 0; i < years.Count; i++) {
					// The inner loop keeps years[i] only if it lies between the start and end
					// years inclusive; if the start year is later than the end year, no year
					// matches and the result is empty.
					yearNum = -1;
					for (int k = startTime.Year; k <= endTime.Year; k++) {
						if (years [i] == k) {
							yearNum = years [i];
							break;
						}
					}
					if (yearNum > 0) {
						if (Environment.TickCount - tc > 90000) {
							throw new Exception ("Поиск длился более 90 секунд. Прерываем поиск.");
						}

						List<int> months = GetArchiveMonths (conParams, yearNum, ref getRequest, ref getResponse, ref responseStream);
						if (months != null && months.Count > 0) {
							int monthNum = -1;
							for (int j = 0; j < months.Count; j++) {
								monthNum = -1;
								// A month is out of range only when it is before the start month
								// in the start year or after the end month in the end year; months
								// of years strictly between the bounds always pass.
								bool bInRange = true;
								if (yearNum == startTime.Year) {
									if (months [j] < startTime.Month) {
										bInRange = false;
									}
								}
								if (yearNum == endTime.Year) {
									if (months [j] > endTime.Month) {
										bInRange = false;
									}
								}
								if (bInRange) {
									monthNum = months [j];

									if (Environment.TickCount - tc > 90000) {
										throw new Exception ("Поиск длился более 90 секунд. Прерываем поиск.");
									}

									List<int> days = GetArchiveDays (conParams, yearNum, monthNum, chNum, ref getRequest, ref getResponse, ref responseStream);
									if (days != null && days.Count > 0) {
										int dayNum = -1;
										for (int k = 0; k < days.Count; k++) {
											// bInRange is reset for each day; the day bound
											// applies only when both year and month equal the
											// bound's year and month, and the same nesting repeats
											// for hours and minutes.
											bInRange = true;
											if (yearNum == startTime.Year) {
												if (monthNum == startTime.Month) {
													if (days [k] < startTime.Day) {
														bInRange = false;
													}
												}
											}
											if (yearNum == endTime.Year) {
												if (monthNum == endTime.Month) {
													if (days [k] > endTime.Day) {
														bInRange = false;
													}
												}
											}
											if (bInRange) {
												dayNum = days [k];

												if (Environment.TickCount - tc > 90000) {
													throw new Exception ("Поиск длился более 90 секунд. Прерываем поиск.");
												}

												List<int> hours = GetArchiveHours (conParams, yearNum, monthNum, dayNum, chNum, ref getRequest, ref getResponse, ref responseStream);
												if (hours != null && hours.Count > 0) {
													int hourNum = -1;
													for (int m = 0; m < hours.Count; m++) {
														bInRange = true;
														if (yearNum == startTime.Year) {
															if (monthNum == startTime.Month) {
																if (dayNum == startTime.Day) {
																	if (hours [m] < startTime.Hour) {
																		bInRange = false;
																	}
																}
															}
														}
														if (yearNum == endTime.Year) {
															if (monthNum == endTime.Month) {
																if (dayNum == endTime.Day) {
																	if (hours [m] > endTime.Hour) {
																		bInRange = false;
																	}
																}
															}
														}
														if (bInRange) {
															hourNum = hours [m];

															if (Environment.TickCount - tc > 90000) {
																throw new Exception ("Поиск длился более 90 секунд. Прерываем поиск.");
															}

															List<int> minutes = GetArchiveMinutes (conParams, yearNum, monthNum, dayNum, hourNum, chNum, ref getRequest, ref getResponse, ref responseStream);
															if (minutes != null && minutes.Count > 0) {
																int minuteNum = -1;
																for (int l = 0; l < minutes.Count; l++) {
																	bInRange = true;
																	if (yearNum == startTime.Year) {
																		if (monthNum == startTime.Month) {
																			if (dayNum == startTime.Day) {
																				if (hourNum == startTime.Hour) {
																					if (minutes [l] < startTime.Minute) {
																						bInRange = false;
																					}
																				}
																			}
																		}
																	}
																	if (yearNum == endTime.Year) {
																		if (monthNum == endTime.Month) {
																			if (dayNum == endTime.Day) {
																				if (hourNum == endTime.Hour) {
																					if (minutes [l] > endTime.Minute) {
																						bInRange = false;
																					}
																				}
																			}
																		}
																	}
																	if (bInRange) {
																		minuteNum = minutes [l];
																		// Each minute becomes a fragment from that minute to
																		// the next one, with both ends built as local times
																		// and converted to UTC; for example minute 59 of
																		// hour 10 covers 10:59 to 11:00 local.
																		fragments.Add (new Gardalor.IpDevices.Storage.Archive.ArchiveFragment (
																			new DateTime (yearNum, monthNum, dayNum, hourNum, minuteNum, 0, DateTimeKind.Local).ToUniversalTime (),
																			new DateTime (yearNum, monthNum, dayNum, hourNum, minuteNum, 0, DateTimeKind.Local).AddMinutes (1).ToUniversalTime ()
																		));
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// Closing here releases the response from the last query when the walk completes
			// normally; the catches below do the same before returning null.
			if (getResponse != null) {
				getResponse.Close ();
			}
		} catch (System.Threading.ThreadAbortException ex) {
			Logger.LogMessage (ex.Message + " get fragments pinetron");
			if (getResponse != null) {
				getResponse.Close ();
			}
			return null;
		} catch (Exception ex) {
			Logger.LogMessage (ex.Message + " get fragments pinetron");
			if (getResponse != null) {
				getResponse.Close ();
			}
			return null;
		}

		return fragments;
	}

	protected static List<int> GetArchiveYears (ConnectionParameters conParams,
		ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref System.IO.Stream responseStream)
	{
		List<int> years = new List<int> ();
		NetworkCredential netCredentials = new NetworkCredential (
			                                   conParams.Login, conParams.Password);
		string url = string.Format ("http://{0}{1}", conParams.Address,
			             "/search.cgi");
		string[] yearsString = CameraHttpClient.GetResponseLines (netCredentials, url, ref getRequest, ref getResponse, ref responseStream);
		if (yearsString != null && yearsString.Length > 2) {
			for (int i = 1; i < yearsString.Length - 1; i++) {
				int val = -1;
				if (int.TryParse (yearsString [i], out val)) {
					if (val > 0) {
						years.Add (val);
					}
				}
			}
		}
		return years;
	}

	protected static List<int> GetArchiveMonths (ConnectionParameters conParams, int year,
		ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref System.IO.Stream responseStream)
	{
		List<int> months = new List<int> ();
		NetworkCredential netCredentials = new NetworkCredential (
			                                   conParams.Login, conParams.Password);
		string url = string.Format ("http://{0}{1}", conParams.Address,
			             "/search.cgi?year=" + year.ToString ());
		string[] yearsString = CameraHttpClient.GetResponseLines (netCredentials, url, ref getRequest, ref getResponse, ref responseStream);
		if (yearsString != null && yearsString.Length > 4) {
			for (int i = 3; i < yearsString.Length - 2; i++) {
				int val = -1;
				if (int.TryParse (yearsString [i], out val)) {
					if (val > 0 && val < 13) {
						months.Add (val);
					}
				}
			}
		}
		return months;
	}

	/// <summary>
	/// Reads one month's listing line by line as a small state machine: a line containing "&lt;Day"
	/// sets the current day, a line containing "&lt;/Day" clears it, and a "&lt;Channel" line seen
	/// while a day is set adds that day when its channel number equals chNum + 1. Matching is
	/// case-insensitive because every line is upper-cased. A day followed by several matching
	/// channel lines is added once per line.
	/// </summary>
	protected static List<int> GetArchiveDays (ConnectionParameters conParams, int year, int month, int chNum,
		ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref System.IO.Stream responseStream)
	{
		List<int> days = new List<int> ();
		NetworkCredential netCredentials = new NetworkCredential (
			                                   conParams.Login, conParams.Password);
		string url = string.Format ("http://{0}{1}", conParams.Address,
			             "/search.cgi?year=" + year.ToString () + "&month=" + month.ToString ());
		string[] strings = CameraHttpClient.GetResponseLines (netCredentials, url, ref getRequest, ref getResponse, ref responseStream);
		if (strings != null && strings.Length > 3) {
			int val = -1;
			for (int i = 3; i < strings.Length - 1; i++) {
				// The day number is the text between "<Day" and the last ">" on the line; for
				// example "<Day12>" upper-cases to "<DAY12>", the tag starts at 0 and the last ">"
				// is at 6, so the substring from 4 of length 2 gives 12.
				if (strings [i].ToUpperInvariant ().Contains ("<Day".ToUpperInvariant ())) {
					val = -1;
					int indDay1 = strings [i].ToUpperInvariant ().IndexOf ("<Day".ToUpperInvariant ());
					if (indDay1 >= 0) {
						int indDay2 = strings [i].ToUpperInvariant ().LastIndexOf (">".ToUpperInvariant ());
						if (indDay2 > indDay1 + "<Day".ToUpperInvariant ().Length) {
							int dayOut = -1;
							if (int.TryParse (strings [i].ToUpperInvariant ().Substring (indDay1 + "<Day".ToUpperInvariant ().Length,
								    indDay2 - (indDay1 + "<Day".ToUpperInvariant ().Length)), out dayOut)) {
								// Only 1 to 31 is accepted; otherwise val stays -1 and later
								// channel lines are ignored until the next "<Day" line.
								if (dayOut > 0 && dayOut < 32) {
									val = dayOut;
								}
							}
						}
					}
				} else if (strings [i].ToUpperInvariant ().Contains ("</Day".ToUpperInvariant ())) {
					val = -1;
				} else if (val > 0 && strings [i].ToUpperInvariant ().Contains ("<Channel".ToUpperInvariant ())) {
					int indDay1 = strings [i].ToUpperInvariant ().IndexOf ("<Channel".ToUpperInvariant ());
					if (indDay1 >= 0) {
						int indDay2 = strings [i].ToUpperInvariant ().LastIndexOf (">".ToUpperInvariant ());
						if (indDay2 > indDay1 + "<Channel".ToUpperInvariant ().Length) {
							int dayOut = -1;
							if (int.TryParse (strings [i].ToUpperInvariant ().Substring (indDay1 + "<Channel".ToUpperInvariant ().Length,
								    indDay2 - (indDay1 + "<Channel".ToUpperInvariant ().Length)), out dayOut)) {
								// chNum is the index computed by the caller, so with a
								// multi-channel server and ChannelNum 2, chNum is 1 and only
								// "<Channel2>" lines count.
								if (dayOut == chNum + 1) {
									days.Add (val);
								}
							}
						}
					}
				}
			}
		}
		return days;
	}

	/// <summary>
	/// Same state machine as GetArchiveDays using "&lt;Hour" and "&lt;/Hour" tags for one day,
	/// scanning from line index 4 up to, but not including, the last line, and needing at least six
	/// lines. Hours 0 to 23 are accepted and added when a following "&lt;Channel" line equals chNum
	/// + 1.
	/// </summary>
	protected static List<int> GetArchiveHours (ConnectionParameters conParams, int year, int month, int day, int chNum,
		ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref System.IO.Stream responseStream)
	{
		List<int> hours = new List<int> ();
		NetworkCredential netCredentials = new NetworkCredential (
			                                   conParams.Login, conParams.Password);
		string url = string.Format ("http://{0}{1}", conParams.Address,
			             "/search.cgi?year=" + year.ToString () + "&month=" + month.ToString () + "&day=" + day.ToString ());
		string[] strings = CameraHttpClient.GetResponseLines (netCredentials, url, ref getRequest, ref getResponse, ref responseStream);
		if (strings != null && strings.Length > 5) {
			int val = -1;
			for (int i = 4; i < strings.Length - 1; i++) {
				if (strings [i].ToUpperInvariant ().Contains ("<Hour".ToUpperInvariant ())) {
					val = -1;
					int indHour1 = strings [i].ToUpperInvariant ().IndexOf ("<Hour".ToUpperInvariant ());
					if (indHour1 >= 0) {
						int indHour2 = strings [i].ToUpperInvariant ().LastIndexOf (">".ToUpperInvariant ());
						if (indHour2 > indHour1 + "<Hour".ToUpperInvariant ().Length) {
							int hourOut = -1;
							if (int.TryParse (strings [i].ToUpperInvariant ().Substring (indHour1 + "<Hour".ToUpperInvariant ().Length,
								    indHour2 - (indHour1 + "<Hour".ToUpperInvariant ().Length)), out hourOut)) {
								if (hourOut >= 0 && hourOut < 24) {
									val = hourOut;
								}
							}
						}
					}
				} else if (strings [i].ToUpperInvariant ().Contains ("</Hour".ToUpperInvariant ())) {
					val = -1;
				} else if (val >= 0 && strings [i].ToUpperInvariant ().Contains ("<Channel".ToUpperInvariant ())) {
					int indHour1 = strings [i].ToUpperInvariant ().IndexOf ("<Channel".ToUpperInvariant ());
					if (indHour1 >= 0) {
						int indHour2 = strings [i].ToUpperInvariant ().LastIndexOf (">".ToUpperInvariant ());
						if (indHour2 > indHour1 + "<Channel".ToUpperInvariant ().Length) {
							int hourOut = -1;
							if (int.TryParse (strings [i].ToUpperInvariant ().Substring (indHour1 + "<Channel".ToUpperInvariant ().Length,
								    indHour2 - (indHour1 + "<Channel".ToUpperInvariant ().Length)), out hourOut)) {
								if (hourOut == chNum + 1) {
									hours.Add (val);
								}
							}
						}
					}
				}
			}
		}
		return hours;
	}

	/// <summary>
	/// Reads one hour's listing: a line containing "Time:" sets the current minute, and any later
	/// "&lt;Channel" line whose number equals chNum + 1 adds it. There is no closing tag that
	/// clears the minute, so it stays set until the next "Time:" line and each matching channel
	/// line after it adds it again.
	/// </summary>
	protected static List<int> GetArchiveMinutes (ConnectionParameters conParams,
		int year, int month, int day, int hour, int chNum,
		ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref System.IO.Stream responseStream)
	{
		List<int> minutes = new List<int> ();
		NetworkCredential netCredentials = new NetworkCredential (
			                                   conParams.Login, conParams.Password);
		string url = string.Format ("http://{0}{1}", conParams.Address,
			             "/search.cgi?year=" + year.ToString () + "&month=" + month.ToString () + "&day=" + day.ToString () +
			             "&hour=" + hour.ToString ());
		string[] strings = CameraHttpClient.GetResponseLines (netCredentials, url, ref getRequest, ref getResponse, ref responseStream);
		if (strings != null && strings.Length > 5) {
			int val = -1;
			for (int i = 4; i < strings.Length - 1; i++) {
				if (strings [i].ToUpperInvariant ().Contains ("Time:".ToUpperInvariant ())) {
					val = -1;
					int indHour1 = strings [i].ToUpperInvariant ().IndexOf ("Time:".ToUpperInvariant ());
					if (indHour1 >= 0) {
						// The minute is the text between "Time:" and the last colon on the line;
						// for example "Time:07:00" upper-cases to "TIME:07:00", the last colon is
						// at 7, so the substring from 5 of length 2 gives 7. A line like "Time:07"
						// with no further colon is skipped.
						int indHour2 = strings [i].ToUpperInvariant ().LastIndexOf (":".ToUpperInvariant ());
						if (indHour2 > indHour1 + "Time:".ToUpperInvariant ().Length) {
							int hourOut = -1;
							if (int.TryParse (strings [i].ToUpperInvariant ().Substring (indHour1 + "Time:".ToUpperInvariant ().Length,
								    indHour2 - (indHour1 + "Time:".ToUpperInvariant ().Length)), out hourOut)) {
								// Only 0 to 59 is accepted; a failed parse leaves val at -1 so the
								// following channel lines add nothing.
								if (hourOut >= 0 && hourOut < 60) {
									val = hourOut;
								}
							}
						}
					}
				} else if (val >= 0 && strings [i].ToUpperInvariant ().Contains ("<Channel".ToUpperInvariant ())) {
					int indHour1 = strings [i].ToUpperInvariant ().IndexOf ("<Channel".ToUpperInvariant ());
					if (indHour1 >= 0) {
						int indHour2 = strings [i].ToUpperInvariant ().LastIndexOf (">".ToUpperInvariant ());
						if (indHour2 > indHour1 + "<Channel".ToUpperInvariant ().Length) {
							int hourOut = -1;
							if (int.TryParse (strings [i].ToUpperInvariant ().Substring (indHour1 + "<Channel".ToUpperInvariant ().Length,
								    indHour2 - (indHour1 + "<Channel".ToUpperInvariant ().Length)), out hourOut)) {
								if (hourOut == chNum + 1) {
									minutes.Add (val);
								}
							}
						}
					}
				}
			}
		}
		return minutes;
	}

	/// <summary>
	/// Every frame is passed on before the pending check, so a seek-only opening still delivers its
	/// first frame and then pauses. The flag is cleared before PausePlayback so the pause is issued
	/// only once per pending seek.
	/// </summary>
	protected override void ProcessVideoFrame (Gardalor.Frames.Video.RawVideoFrame frame)
	{
		base.OnFrameReceived (frame);
		if (SeekPending) {
			SeekPending = false;
			PausePlayback ();
		}
	}
}
