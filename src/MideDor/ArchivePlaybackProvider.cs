/*
 * Plays back and indexes a camera's recorded archive over HTTP. BuildPlaybackUrl turns the archive
 * start time, direction and speed into the playback query that the base stream provider uses. The
 * static search methods walk the device's archive tree one level at a time: year, then month, day,
 * hour and minute. The day, hour and minute helpers each issue one search.cgi request and pick
 * numbers out of the text lines of the reply. The request, response and stream variables are
 * passed by ref through every helper, so one set is shared across a whole search and closed at its
 * end. Deeper requests are preceded by a 90-second elapsed-time check that throws; each search's
 * catch block logs it and returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Storage.Archive;

using RussianLanguage;
using Basic.Net;
using Gardalor.ApplicationRunning;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Video.JPEG;
using GardalorLogging;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Sound.G726;
using Gardalor.IpDevices.RS485Management;

namespace Midedor
{
	/// <summary>
	/// Archive stream provider whose own instance behaviour is the playback query; the static
	/// members run archive searches without needing an instance.
	/// </summary>
	public class ArchivePlaybackProvider
		: ArchiveStreamProvider
	{
		public ArchivePlaybackProvider( ConnectionParameters conParams, ArchiveSubStreamParameters subParams )
			: base( conParams, subParams )
		{
		}

		/// <summary>
		/// Stores the query in queryString from archiveSubParams. When Forward has no value,
		/// SeekPending is set and the query still carries speed 1. When b is true, the start time
		/// is replaced by the fixed UTC time built below.
		/// </summary>
		protected override void BuildPlaybackUrl( bool b )
		{
			int c = 1;

			DateTime e = archiveSubParams.StartTime;

			if ( archiveSubParams.Forward.HasValue )
			{
				// Speed maps to a step multiplier: 5 or less gives 1, above 5 and below 10 gives
				// 2, 10 up to below 15 gives 4, and 15 or more gives 8. For example, Speed 12
				// gives 4.
				if ( archiveSubParams.Speed > 5 )
				{
					if ( archiveSubParams.Speed < 10 )
					{
						c = 2;
					}
					else if ( archiveSubParams.Speed < 15 )
					{
						c = 4;
					}
					else
					{
						c = 8;
					}
				}

				// Backward playback is expressed as a negative step, so Speed 12 with Forward
				// false yields -4.
				if ( archiveSubParams.Forward == false )
				{
					c = -c;
				}
			}
			else
			{
				SeekPending = true;
			}

			if ( b == true )
			{
				e = new DateTime( 2000, 1, 1, 0, 0, 0, DateTimeKind.Utc );
			}

			// The template takes the start time converted to local time as yyyyMMddHHmmss followed
			// by three literal zeros, then c as the Speed value.
			queryString = "/playback.cgi?Time={0}000&Speed={1}&".F( e.ToLocalTime().ToString( "yyyyMMddHHmmss" ), c );
		}

		/// <summary>
		/// Returns, as UTC, the first archived minute at or after absMinTime, walking each level in
		/// the order the device lists it and stopping at the first minute that survives the
		/// filters. Returns null when nothing matches or when any exception, including the
		/// 90-second limit, is caught.
		/// </summary>
		public static DateTime? GetMinFragmentsTime_XM30( ConnectionParameters conParams, DateTime? absMinTime, DateTime? absMaxTime )
		{
			HttpWebRequest getRequest = null;
			HttpWebResponse getResponse = null;
			Stream responseStream = null;

			try
			{
				// For a multi-channel server the channel number is made zero-based and clamped at
				// 0, because the minute helper uses it as a bit index into the hex VideoMask;
				// other devices use it unchanged.
				int chNum = conParams.ChannelNum;

				if ( conParams.IsMultiChannelServer == true )
				{
					chNum--;
					if ( chNum < 0 )
					{
						chNum = 0;
					}
				}

				// Start of the search budget. Environment.TickCount counts milliseconds, so the
				// checks below compare the elapsed time against 90 * 1000.
				int ticksStart = Environment.TickCount;

				NetworkCredential myNetworkCredential = new NetworkCredential( conParams.Login, conParams.Password );

				// Passing the same ref variables to every helper lets the last response that
				// CameraHttpClient leaves in them reach the Close calls at the end of this method.
				List<int> yearList =
					GetArchiveYears( conParams, ref getRequest, ref getResponse, ref responseStream );

				int year = -1;

				if ( ( yearList != null ) && ( yearList.Count > 0 ) )
				{
					for ( int y = 0; y < yearList.Count; y++ )
					{
						year = yearList[ y ];

						if ( year <= 0 )
						{
							continue;
						}

						// absMinTime is compared in local time because the tree values are treated
						// as local time when the result is built.
						if ( ( absMinTime.HasValue == true )
							&& ( year < absMinTime.Value.ToLocalTime().Year ) )
						{
							continue;
						}

						// Checked before each month request; more than 90000 elapsed milliseconds
						// aborts the whole search through the catch below.
						if ( Environment.TickCount - ticksStart > 90 * 1000 )
						{
							throw new Exception( @"Поиск длился более 90 секунд. Прерываем поиск." );
						}

						List<int> monthList =
							GetArchiveMonths( conParams, year, ref getRequest, ref getResponse, ref responseStream );

						if ( ( monthList != null ) && ( monthList.Count > 0 ) )
						{
							int month = -1;
							for ( int m = 0; m < monthList.Count; m++ )
							{
								bool go = true;

								if ( go == true )
								{
									month = monthList[ m ];

									// A lower level is filtered only while every higher level
									// equals absMinTime's. Example: with absMinTime at 14:30 on
									// day 10 of month 5, month 4 is skipped and month 5 is
									// searched from day 10. In month 6, every day, hour and minute
									// passes.
									if ( ( absMinTime.HasValue == true )
										&& ( year == absMinTime.Value.ToLocalTime().Year )
										&& ( month < absMinTime.Value.ToLocalTime().Month ) )
									{
										continue;
									}

									if ( Environment.TickCount - ticksStart > 90 * 1000 )
									{
										throw new Exception( @"Поиск длился более 90 секунд. Прерываем поиск." );
									}

									List<int> dayList =
										GetArchiveDays_XM30( conParams, year, month,
											ref getRequest, ref getResponse, ref responseStream );

									if ( ( dayList != null ) && ( dayList.Count > 0 ) )
									{
										int day = -1;
										for ( int d = 0; d < dayList.Count; d++ )
										{
											bool go2 = true;

											if ( go2 == true )
											{
												day = dayList[ d ];

												if ( ( absMinTime.HasValue == true )
													&& ( year == absMinTime.Value.ToLocalTime().Year )
													&& ( month == absMinTime.Value.ToLocalTime().Month )
													&& ( day < absMinTime.Value.ToLocalTime().Day ) )
												{
													continue;
												}

												if ( Environment.TickCount - ticksStart > 90 * 1000 )
												{
													throw new Exception( @"Поиск длился более 90 секунд. Прерываем поиск." );
												}

												List<int> hourList =
													GetArchiveHours_XM30( conParams, year, month, day,
														ref getRequest, ref getResponse, ref responseStream );

												if ( ( hourList != null ) && ( hourList.Count > 0 ) )
												{
													int hour = -1;
													for ( int h = 0; h < hourList.Count; h++ )
													{
														bool go3 = true;

														if ( go3 == true )
														{
															hour = hourList[ h ];

															if ( ( absMinTime.HasValue == true )
																&& ( year == absMinTime.Value.ToLocalTime().Year )
																&& ( month == absMinTime.Value.ToLocalTime().Month )
																&& ( day == absMinTime.Value.ToLocalTime().Day )
																&& ( hour < absMinTime.Value.ToLocalTime().Hour ) )
															{
																continue;
															}

															if ( Environment.TickCount - ticksStart > 90 * 1000 )
															{
																throw new Exception( @"Поиск длился более 90 секунд. Прерываем поиск." );
															}

															List<int> minuteList =
																GetArchiveMinutes_XM30( conParams, year, month, day, hour,
																chNum, ref getRequest, ref getResponse, ref responseStream );

															if ( ( minuteList != null ) && ( minuteList.Count > 0 ) )
															{
																int minute = -1;
																for ( int mi = 0; mi < minuteList.Count; mi++ )
																{
																	bool go4 = true;

																	if ( go4 == true )
																	{
																		minute = minuteList[ mi ];

																		if ( ( absMinTime.HasValue == true )
																			&& ( year == absMinTime.Value.ToLocalTime().Year )
																			&& ( month == absMinTime.Value.ToLocalTime().Month )
																			&& ( day == absMinTime.Value.ToLocalTime().Day )
																			&& ( hour == absMinTime.Value.ToLocalTime().Hour )
																			&& ( minute < absMinTime.Value.ToLocalTime().Minute ) )
																		{
																			continue;
																		}

																		// The first surviving minute ends the search.
																		// Seconds are set to 0 and the local time is
																		// converted to UTC, and leaving here runs the
																		// finally block, which closes the response.
																		return new DateTime( year, month, day, hour, minute, 0, DateTimeKind.Local )
																			.ToUniversalTime();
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

				// The response is closed here on the normal path and again in the finally block below.
				if ( getResponse != null )
				{
					getResponse.Close();
				}
			}
			catch ( ThreadAbortException exc )
			{
				Logger.WriteToLog( exc.Message + @" get min fragments pinetron XM30" );
			}
			catch ( Exception exc )
			{
				Logger.WriteToLog( exc.Message + @" get min fragments pinetron XM30" );
			}
			finally
			{
				if ( getResponse != null )
				{
					getResponse.Close();
				}
			}
			// Reached when the tree held no minute at or after absMinTime or when an exception was
			// caught.
			return null;
		}

		/// <summary>
		/// Mirror of the minimum search that looks for the last archived minute at or before
		/// absMaxTime. Each list is reversed before it is walked, and entries later than absMaxTime
		/// are skipped. With no finally block, the response is closed explicitly before the
		/// successful return and after the loops.
		/// </summary>
		public static DateTime? GetMaxFragmentsTime_XM30( ConnectionParameters conParams, DateTime? absMinTime, DateTime? absMaxTime )
		{
			try
			{
				int chNum = conParams.ChannelNum;

				if ( conParams.IsMultiChannelServer == true )
				{
					chNum--;
					if ( chNum < 0 )
					{
						chNum = 0;
					}
				}

				int ticksStart = Environment.TickCount;

				NetworkCredential myNetworkCredential = new NetworkCredential( conParams.Login, conParams.Password );

				HttpWebRequest getRequest = null;
				HttpWebResponse getResponse = null;
				Stream responseStream = null;

				List<int> yearList =
					GetArchiveYears( conParams, ref getRequest, ref getResponse, ref responseStream );

				int year = -1;

				if ( ( yearList != null ) && ( yearList.Count > 0 ) )
				{
					// Reverse works in place on the list the helper returned, so the walk starts
					// from the device's last entry; the same happens at every level below.
					yearList.Reverse();

					for ( int y = 0; y < yearList.Count; y++ )
					{
						year = yearList[ y ];

						if ( year <= 0 )
						{
							continue;
						}

						// Only entries after absMaxTime are excluded. For example, with absMaxTime
						// in month 5, month 6 of that year is skipped, and month 4 is searched
						// with no day, hour or minute limit.
						if ( ( absMaxTime.HasValue == true )
							&& ( year > absMaxTime.Value.ToLocalTime().Year ) )
						{
							continue;
						}

						if ( Environment.TickCount - ticksStart > 90 * 1000 )
						{
							throw new Exception( @"Поиск длился более 90 секунд. Прерываем поиск." );
						}

						List<int> monthList =
							GetArchiveMonths( conParams, year, ref getRequest, ref getResponse, ref responseStream );

						if ( ( monthList != null ) && ( monthList.Count > 0 ) )
						{
							monthList.Reverse();

							int month = -1;
							for ( int m = 0; m < monthList.Count; m++ )
							{
								bool go = true;

								if ( go == true )
								{
									month = monthList[ m ];

									if ( ( absMaxTime.HasValue == true )
										&& ( year == absMaxTime.Value.ToLocalTime().Year )
										&& ( month > absMaxTime.Value.ToLocalTime().Month ) )
									{
										continue;
									}

									if ( Environment.TickCount - ticksStart > 90 * 1000 )
									{
										throw new Exception( @"Поиск длился более 90 секунд. Прерываем поиск." );
									}

									List<int> dayList =
										GetArchiveDays_XM30( conParams, year, month,
											ref getRequest, ref getResponse, ref responseStream );

									if ( ( dayList != null ) && ( dayList.Count > 0 ) )
									{
										dayList.Reverse();

										int day = -1;
										for ( int d = 0; d < dayList.Count; d++ )
										{
											bool go2 = true;

											if ( go2 == true )
											{
												day = dayList[ d ];

												if ( ( absMaxTime.HasValue == true )
													&& ( year == absMaxTime.Value.ToLocalTime().Year )
													&& ( month == absMaxTime.Value.ToLocalTime().Month )
													&& ( day > absMaxTime.Value.ToLocalTime().Day ) )
												{
													continue;
												}

												if ( Environment.TickCount - ticksStart > 90 * 1000 )
												{
													throw new Exception( @"Поиск длился более 90 секунд. Прерываем поиск." );
												}

												List<int> hourList =
													GetArchiveHours_XM30( conParams, year, month, day,
														ref getRequest, ref getResponse, ref responseStream );

												if ( ( hourList != null ) && ( hourList.Count > 0 ) )
												{
													hourList.Reverse();

													int hour = -1;
													for ( int h = 0; h < hourList.Count; h++ )
													{
														bool go3 = true;

														if ( go3 == true )
														{
															hour = hourList[ h ];

															if ( ( absMaxTime.HasValue == true )
																&& ( year == absMaxTime.Value.ToLocalTime().Year )
																&& ( month == absMaxTime.Value.ToLocalTime().Month )
																&& ( day == absMaxTime.Value.ToLocalTime().Day )
																&& ( hour > absMaxTime.Value.ToLocalTime().Hour ) )
															{
																continue;
															}

															if ( Environment.TickCount - ticksStart > 90 * 1000 )
															{
																throw new Exception( @"Поиск длился более 90 секунд. Прерываем поиск." );
															}

															List<int> minuteList =
																GetArchiveMinutes_XM30( conParams, year, month, day, hour,
																chNum, ref getRequest, ref getResponse, ref responseStream );

															if ( ( minuteList != null ) && ( minuteList.Count > 0 ) )
															{
																minuteList.Reverse();

																int minute = -1;
																for ( int mi = 0; mi < minuteList.Count; mi++ )
																{
																	bool go4 = true;

																	if ( go4 == true )
																	{
																		minute = minuteList[ mi ];

																		if ( ( absMaxTime.HasValue == true )
																			&& ( year == absMaxTime.Value.ToLocalTime().Year )
																			&& ( month == absMaxTime.Value.ToLocalTime().Month )
																			&& ( day == absMaxTime.Value.ToLocalTime().Day )
																			&& ( hour == absMaxTime.Value.ToLocalTime().Hour )
																			&& ( minute > absMaxTime.Value.ToLocalTime().Minute ) )
																		{
																			continue;
																		}

																		// Closed here because this return has no finally
																		// block to close it.
																		if ( getResponse != null )
																		{
																			getResponse.Close();
																		}

																		return new DateTime( year, month, day, hour, minute, 0, DateTimeKind.Local )
																			.ToUniversalTime();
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

				if ( getResponse != null )
				{
					getResponse.Close();
				}
			}
			catch ( ThreadAbortException exc )
			{
				Logger.WriteToLog( exc.Message + @" get max fragments pinetron XM30" );
			}
			catch ( Exception exc )
			{
				Logger.WriteToLog( exc.Message + @" get max fragments pinetron XM30" );
			}
			// Null means no minute at or before absMaxTime was found, or the search failed.
			return null;
		}

		/// <summary>
		/// Lists every archived minute between startTime and endTime as a five-minute fragment.
		/// Both bounds are converted to local time to match the tree values. Each level is cut only
		/// where it touches a bound: months are limited only in the start or end year, days only in
		/// the start or end month, and so on down to minutes. Returns an empty list when nothing
		/// matches and null when an exception is caught.
		/// </summary>
		public static List<ArchiveFragment> GetArchiveFragments_XM30( ConnectionParameters conParams, DateTime startTime, DateTime endTime )
		{
			int chNum = conParams.ChannelNum;

			if ( conParams.IsMultiChannelServer == true )
			{
				chNum--;
				if ( chNum < 0 )
				{
					chNum = 0;
				}
			}

			int ticksStart = Environment.TickCount;

			// Filled in the order the device lists each level; fragments are neither sorted nor
			// merged.
			List<ArchiveFragment> archFragments = new List<ArchiveFragment>();
			try
			{
				HttpWebRequest getRequest = null;
				HttpWebResponse getResponse = null;
				Stream responseStream = null;

				startTime = startTime.ToLocalTime();
				endTime = endTime.ToLocalTime();

				List<int> yearList =
					GetArchiveYears( conParams, ref getRequest, ref getResponse, ref responseStream );

				int year = -1;

				if ( ( yearList != null ) && ( yearList.Count > 0 ) )
				{
					for ( int y = 0; y < yearList.Count; y++ )
					{
						year = -1;

						// A year is kept when it equals either bound's year or lies strictly
						// between them. Otherwise year stays -1 and the year > 0 test skips it.
						if ( yearList[ y ] == startTime.Year )
						{
							year = yearList[ y ];
						}
						else
						{
							if ( yearList[ y ] == endTime.Year )
							{
								year = yearList[ y ];
							}
							else if ( ( yearList[ y ] > startTime.Year )
								&& ( yearList[ y ] < endTime.Year ) )
							{
								year = yearList[ y ];
							}
						}

						if ( year > 0 )
						{
							if ( Environment.TickCount - ticksStart > 90 * 1000 )
							{
								throw new Exception( @"Поиск длился более 90 секунд. Прерываем поиск." );
							}

							List<int> monthList =
								GetArchiveMonths( conParams, year, ref getRequest, ref getResponse, ref responseStream );

							if ( ( monthList != null ) && ( monthList.Count > 0 ) )
							{
								int month = -1;
								for ( int m = 0; m < monthList.Count; m++ )
								{
									bool go = true;

									// Months below the start month are dropped only in the start
									// year, and months above the end month only in the end year;
									// in a year between the bounds every month passes.
									if ( year == startTime.Year )
									{
										if ( monthList[ m ] < startTime.Month )
										{
											go = false;
										}
									}

									if ( year == endTime.Year )
									{
										if ( monthList[ m ] > endTime.Month )
										{
											go = false;
										}
									}

									if ( go == true )
									{
										month = monthList[ m ];

										if ( Environment.TickCount - ticksStart > 90 * 1000 )
										{
											throw new Exception( @"Поиск длился более 90 секунд. Прерываем поиск." );
										}

										List<int> dayList =
											GetArchiveDays_XM30( conParams, year, month,
												ref getRequest, ref getResponse, ref responseStream );

										if ( ( dayList != null ) && ( dayList.Count > 0 ) )
										{
											int day = -1;
											for ( int d = 0; d < dayList.Count; d++ )
											{
												bool go2 = true;

												if ( year == startTime.Year
													&& month == startTime.Month )
												{
													if ( dayList[ d ] < startTime.Day )
													{
														go2 = false;
													}
												}

												if ( year == endTime.Year
													&& month == endTime.Month )
												{
													if ( dayList[ d ] > endTime.Day )
													{
														go2 = false;
													}
												}

												if ( go2 == true )
												{
													day = dayList[ d ];

													List<int> hourList =
														GetArchiveHours_XM30( conParams, year, month, day,
															ref getRequest, ref getResponse, ref responseStream );

													if ( ( hourList != null ) && ( hourList.Count > 0 ) )
													{
														int hour = -1;
														for ( int h = 0; h < hourList.Count; h++ )
														{
															bool go3 = true;

															if ( year == startTime.Year
																&& month == startTime.Month
																&& day == startTime.Day )
															{
																if ( hourList[ h ] < startTime.Hour )
																{
																	go3 = false;
																}
															}

															if ( year == endTime.Year
																&& month == endTime.Month
																&& day == endTime.Day )
															{
																if ( hourList[ h ] > endTime.Hour )
																{
																	go3 = false;
																}
															}

															if ( go3 == true )
															{
																hour = hourList[ h ];

																if ( Environment.TickCount - ticksStart > 90 * 1000 )
																{
																	throw new Exception( @"Поиск длился более 90 секунд. Прерываем поиск." );
																}

																List<int> minuteList =
																	GetArchiveMinutes_XM30( conParams, year, month, day, hour,
																	chNum, ref getRequest, ref getResponse, ref responseStream );

																if ( ( minuteList != null ) && ( minuteList.Count > 0 ) )
																{
																	int minute = -1;
																	for ( int mi = 0; mi < minuteList.Count; mi++ )
																	{
																		bool go4 = true;

																		// Example: with startTime 10:58 and endTime 11:03 on
																		// the same day, hour 10 keeps minutes 58 and 59 and
																		// hour 11 keeps minutes 0 to 3. Hours before 10 or
																		// after 11 were already cut at the hour level.
																		if ( year == startTime.Year
																			&& month == startTime.Month
																			&& day == startTime.Day
																			&& hour == startTime.Hour )
																		{
																			if ( minuteList[ mi ] < startTime.Minute )
																			{
																				go4 = false;
																			}
																		}

																		if ( year == endTime.Year
																			&& month == endTime.Month
																			&& day == endTime.Day
																			&& hour == endTime.Hour )
																		{
																			if ( minuteList[ mi ] > endTime.Minute )
																			{
																				go4 = false;
																			}
																		}

																		if ( go4 == true )
																		{
																			minute = minuteList[ mi ];

																			// Each reported minute becomes a fragment from that
																			// minute to five minutes later, both converted to
																			// UTC. A minute at 10:58 local gives a fragment
																			// ending at 11:03 local.
																			archFragments.Add( new ArchiveFragment(
																				new DateTime( year, month, day, hour, minute, 0, DateTimeKind.Local )
																				.ToUniversalTime(),
																				new DateTime( year, month, day, hour, minute, 0, DateTimeKind.Local )
																				.AddMinutes( 5 ).ToUniversalTime() ) );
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

				if ( getResponse != null )
				{
					getResponse.Close();
				}
			}
			catch ( ThreadAbortException exc )
			{
				Logger.WriteToLog( exc.Message + @" get fragments pinetron XM30" );
				// Any failure discards the partial list and yields null instead.
				return null;
			}
			catch ( Exception exc )
			{
				Logger.WriteToLog( exc.Message + @" get fragments pinetron XM30" );
				return null;
			}
			return archFragments;
		}

		/// <summary>
		/// Returns the days of year and month whose block in the search.cgi reply contains a Video:
		/// Exist line. The reply is handled as text lines, and matching ignores case because both
		/// the line and each marker are uppercased.
		/// </summary>
		protected static List<int> GetArchiveDays_XM30( ConnectionParameters conParams, int year, int month,
			ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref Stream responseStream )
		{
			List<int> lst = new List<int>();

			NetworkCredential myNetworkCredential = new NetworkCredential( conParams.Login, conParams.Password );

			// The day listing is requested with year and month only; the hour and minute helpers
			// add day and hour to the same query.
			string url = @"http://{0}{1}".F( conParams.Address,
				@"/search.cgi?year=" + year.ToString()
				+ @"&month=" + month.ToString() );

			string[] lines = CameraHttpClient.GetCameraResponse( myNetworkCredential, url,
				ref getRequest, ref getResponse, ref responseStream );

			// A reply of four lines or fewer gives an empty list. Lines before index 3 and the
			// final line are never examined.
			if ( ( lines != null ) && ( lines.Length > 3 ) )
			{
				int archiveDay = -1;

				for ( int l = 3; l < lines.Length - 1; l++ )
				{
					// An opening <Day line starts a block, and its number sits between the tag
					// name and the last > on the line. For example, <Day12> gives lb 0, rb 6 and
					// the text 12.
					if ( lines[ l ].ToUpperInvariant().Contains( @"<Day".ToUpperInvariant() ) )
					{
						archiveDay = -1;

						int lb = lines[ l ].ToUpperInvariant().IndexOf( @"<Day".ToUpperInvariant() );
						if ( lb >= 0 )
						{
							int rb = lines[ l ].ToUpperInvariant().LastIndexOf( @">".ToUpperInvariant() );

							// Rejects a tag with nothing between its name and the >; the Substring
							// length is the span from the end of <Day to the last >.
							if ( rb > lb + @"<Day".ToUpperInvariant().Length )
							{
								int pd0 = -1;
								if ( int.TryParse( lines[ l ].ToUpperInvariant().Substring(
									lb + @"<Day".ToUpperInvariant().Length,
									rb - ( lb + @"<Day".ToUpperInvariant().Length ) ),
									out pd0 ) == true )
								{
									// Only 1 to 31 is accepted. Anything else leaves archiveDay at
									// -1, so the lines in that block are ignored.
									if ( ( pd0 > 0 ) && ( pd0 < 32 ) )
									{
										archiveDay = pd0;
									}
								}
							}
						}
					}
					else if ( lines[ l ].ToUpperInvariant().Contains( @"</Day".ToUpperInvariant() ) )
					{
						// A closing tag ends the block, so a Video line outside any day block adds
						// nothing.
						archiveDay = -1;
					}
					else if ( archiveDay > 0 )
					{
						// Each such line inside a block adds the day, so two matching lines in one
						// block add it twice.
						if ( lines[ l ].ToUpperInvariant().Contains( @"Video: Exist".ToUpperInvariant() ) )
						{
							lst.Add( archiveDay );
						}
					}
				}
			}
			return lst;
		}

		/// <summary>
		/// Parses &lt;Hour blocks in the reply for one day the same way the day helper parses
		/// &lt;Day blocks.
		/// </summary>
		private static List<int> GetArchiveHours_XM30( ConnectionParameters conParams, int year, int month, int day,
			ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref Stream responseStream )
		{
			List<int> lst = new List<int>();

			NetworkCredential myNetworkCredential = new NetworkCredential( conParams.Login, conParams.Password );

			string url = @"http://{0}{1}".F( conParams.Address,
				@"/search.cgi?year=" + year.ToString()
				+ @"&month=" + month.ToString()
				+ @"&day=" + day.ToString() );

			string[] lines = CameraHttpClient.GetCameraResponse( myNetworkCredential, url,
				ref getRequest, ref getResponse, ref responseStream );

			// Needs more than five lines; scanning starts at index 4 and skips the final line.
			if ( ( lines != null ) && ( lines.Length > 5 ) )
			{
				int archiveHour = -1;

				for ( int l = 4; l < lines.Length - 1; l++ )
				{
					if ( lines[ l ].ToUpperInvariant().Contains( @"<Hour".ToUpperInvariant() ) )
					{
						archiveHour = -1;

						int lb = lines[ l ].ToUpperInvariant().IndexOf( @"<Hour".ToUpperInvariant() );
						if ( lb >= 0 )
						{
							int rb = lines[ l ].ToUpperInvariant().LastIndexOf( @">".ToUpperInvariant() );

							if ( rb > lb + @"<Hour".ToUpperInvariant().Length )
							{
								int pd0 = -1;
								if ( int.TryParse( lines[ l ].ToUpperInvariant().Substring(
									lb + @"<Hour".ToUpperInvariant().Length,
									rb - ( lb + @"<Hour".ToUpperInvariant().Length ) ),
									out pd0 ) == true )
								{
									// Hour 0 is valid, so this range and the later archiveHour >=
									// 0 test both admit it, unlike days, which start at 1.
									if ( ( pd0 >= 0 ) && ( pd0 < 24 ) )
									{
										archiveHour = pd0;
									}
								}
							}
						}
					}
					else if ( lines[ l ].ToUpperInvariant().Contains( @"</Hour".ToUpperInvariant() ) )
					{
						archiveHour = -1;
					}
					else if ( archiveHour >= 0 )
					{
						if ( lines[ l ].ToUpperInvariant().Contains( @"Video: Exist".ToUpperInvariant() ) )
						{
							lst.Add( archiveHour );
						}
					}
				}
			}
			return lst;
		}

		/// <summary>
		/// Returns the minutes of one hour whose VideoMask has the bit for chNum set. A Time: line
		/// sets the current minute, and every later line up to the next Time: line is checked for
		/// VideoMask, because this reply has no closing marker.
		/// </summary>
		private static List<int> GetArchiveMinutes_XM30( ConnectionParameters conParams, int year, int month, int day, int hour, int chNum,
			ref HttpWebRequest getRequest, ref HttpWebResponse getResponse, ref Stream responseStream )
		{
			List<int> lst = new List<int>();

			NetworkCredential myNetworkCredential = new NetworkCredential( conParams.Login, conParams.Password );

			string url = @"http://{0}{1}".F( conParams.Address,
				@"/search.cgi?year=" + year.ToString()
				+ @"&month=" + month.ToString()
				+ @"&day=" + day.ToString()
				+ @"&hour=" + hour.ToString() );

			string[] lines = CameraHttpClient.GetCameraResponse( myNetworkCredential, url,
				ref getRequest, ref getResponse, ref responseStream );

			if ( ( lines != null ) && ( lines.Length > 5 ) )
			{
				int archiveMinute = -1;

				for ( int l = 4; l < lines.Length - 1; l++ )
				{
					if ( lines[ l ].ToUpperInvariant().Contains( @"Time:".ToUpperInvariant() ) )
					{
						archiveMinute = -1;

						int lb = lines[ l ].ToUpperInvariant().IndexOf( @"Time:".ToUpperInvariant() );
						if ( lb >= 0 )
						{
							// The minute text runs from just after Time: to the last colon on the
							// line. For Time:07:30 that text is 07, which parses as 7. A line with
							// only the one colon fails the length test and leaves the minute at
							// -1.
							int rb = lines[ l ].ToUpperInvariant().LastIndexOf( @":".ToUpperInvariant() );

							if ( rb > lb + @"Time:".ToUpperInvariant().Length )
							{
								int pd0 = -1;
								if ( int.TryParse( lines[ l ].ToUpperInvariant().Substring(
									lb + @"Time:".ToUpperInvariant().Length,
									rb - ( lb + @"Time:".ToUpperInvariant().Length ) ),
									out pd0 ) == true )
								{
									if ( ( pd0 >= 0 ) && ( pd0 < 60 ) )
									{
										archiveMinute = pd0;
									}
								}
							}
						}
					}
					else if ( archiveMinute >= 0 )
					{
						int lb = lines[ l ].ToUpperInvariant().IndexOf( @"VideoMask:".ToUpperInvariant() );
						if ( lb >= 0 )
						{
							string bin = lines[ l ].ToUpperInvariant().Substring( lb + @"VideoMask:".ToUpperInvariant().Length );

							bin = bin.Trim();

							if ( string.IsNullOrEmpty( bin ) == false )
							{
								// The text after VideoMask: is read as hexadecimal. Text that is
								// not valid hex throws, and the calling search catches it and
								// returns null.
								int v = Convert.ToInt32( bin, 16 );

								// Bit chNum selects the channel. With mask 5, chNum 2 tests 4 and
								// keeps the minute, while chNum 1 tests 2 and drops it.
								if ( ( ( 1 << chNum ) & v ) != 0 )
								{
									lst.Add( archiveMinute );
								}
							}
						}
					}
				}
			}
			return lst;
		}
	}
}
