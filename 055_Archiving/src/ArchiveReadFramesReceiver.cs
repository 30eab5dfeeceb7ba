/*
 * Drains one archive read into FramesDistributor: an ArchiveFramesSyncReader is started on a
 * shared queue, and the loop dequeues items from it. Each raw frame must be followed in the queue
 * by its FrameLink. Video and sound pairs build up in separate lists until a
 * ServerTransferDataSplitter item flushes that kind as one ArchiveFramesMessage carrying the last
 * link. The loop ends on stop, dequeue timeout, a broken pair, video end-of-data, an unexpected
 * item type or an exception, and the finally block marks the distributor completed.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.Util;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.SDKWrapper;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using CommonTools.DataQueue;

public class ArchiveReadFramesReceiver : ArchiveFramesReceiverBase
{
	readonly ReaderSource _readerSource;
	/// <summary>
	/// Frames and their links are added in pairs, so each frame list and its link list stay the
	/// same length; all four are null until ExecuteReceiving calls InitFrameLists.
	/// </summary>
	System.Collections.Generic.List<RawFrameWrapper> _rawVideoFrames;
	System.Collections.Generic.List<FrameLink> _videoFrameLinks;
	System.Collections.Generic.List<RawFrameWrapper> _rawSoundFrames;
	System.Collections.Generic.List<FrameLink> _soundFrameLinks;

	readonly ArchiveChannelType _channelType;

	public ArchiveReadFramesReceiver
		( ArchiveFramesReceiverParams parameters, Gardalor.Archiving.FrameCallback consumer, int id
		, ReaderSource readerSource, ArchiveChannelType channelType
		) : base( parameters, consumer, id)
	{
		_readerSource= readerSource;
		_channelType= channelType;
	}

	protected override void ExecuteReceiving
		( object state
		)
	{
		ArchiveFramesReceiverParams parameters= state as ArchiveFramesReceiverParams;

		// This return comes before the try, so SetCompleted in the finally block is not called for
		// a state of the wrong type.
		if (parameters== null)
			return;

		try
		{
			// Queue shared with the sync reader, which receives it at construction; capacity is
			// 2048 items.
			DataQueue<object> queue = new DataQueue<object>(2048, false, false);


			ArchiveTypes ltype = GetArchiveType(_channelType);


			// Every exit from the loop, including the return for an unexpected item, disposes the
			// sync reader before the finally block runs.
			using (ArchiveFramesSyncReader syncReader = new ArchiveFramesSyncReader
					 (_readerSource, parameters, queue, MaxBufferedVideoFrames, ltype)) 
			{
				syncReader.StartReading();

				InitFrameLists();

				while (! IsStopping
					) 
				{
					object item = null;
					// Waits up to 120000 ms (two minutes) per item. A null result means the
					// distributor is not accepting frames, and the loop simply polls again.
					bool? readResult = ReadNextItem(parameters, queue, 120000, ref item);
					if (readResult != null)
					{
						bool? nullable = readResult;
						// readResult is non-null here, so this test reduces to readResult == true;
						// false, a timeout, breaks at the else below.
						if ((!(nullable.GetValueOrDefault() == false)) || !nullable.HasValue)
						{
							RawFrameWrapper rawFrameWrapper = item as RawFrameWrapper;
							if (rawFrameWrapper != null)
							{
								// Raw frames that are neither video nor sound fall through and are
								// dropped without reading a link.
								if (rawFrameWrapper.IsVideoFrame())
								{
									// Consumes the frame's FrameLink from the queue. True keeps
									// looping; false (stopping, or the next item was not a link)
									// ends the loop.
									bool? linkResult = ReadVideoFrameLink(parameters, queue, 120000, ref item);

									if (linkResult != null)
									{
										nullable = linkResult;
										bool flag4 = false;
										if ((!(nullable.GetValueOrDefault() == flag4)) || !nullable.HasValue)
										{
											continue;
										}
										break;
									}
								}
								else if (rawFrameWrapper.IsSoundFrame)
								{
									bool? linkResult = ReadSoundFrameLink(parameters, queue, 120000, ref item);
									if (linkResult != null)
									{
										nullable = linkResult;
										bool flag4 = false;
										if ((!(nullable.GetValueOrDefault() == flag4)) || !nullable.HasValue)
										{
											continue;
										}
										break;
									}
								}
							}
							else
							{
								ServerTransferDataSplitter serverData = item as ServerTransferDataSplitter;
								if (serverData != null)
								{
									// Checked again so that a splitter arriving after a stop
									// request flushes nothing.
									if (IsStopping)
									{
										break;
									}
									// IsVideoData has three values: true flushes video, false
									// flushes sound, and null matches neither branch, so the item
									// is ignored.
									nullable = serverData.IsVideoData;
									bool flag4 = true;
									if ((nullable.GetValueOrDefault() == flag4) && nullable.HasValue)
									{
										// False comes back on video end-of-data, or after the
										// first sent batch when OneVideoFrameOnly is set, and ends
										// the loop.
										bool? videoPushResult = PushVideoFrames(serverData, parameters);

										if (videoPushResult != null)
										{
											nullable = videoPushResult;
											flag4 = false;
											if ((nullable.GetValueOrDefault() == flag4) && nullable.HasValue)
											{
												break;
											}
											continue;
										}
									}
									else
									{
										nullable = serverData.IsVideoData;
										flag4 = false;
										if (nullable.GetValueOrDefault() == flag4
											&& nullable.HasValue
											)
										{
											// PushSoundFrames returns true in every case, so
											// flushing sound never ends the loop.
											bool? soundPushResult = PushSoundFrames
												( serverData, parameters
												);

											if (soundPushResult != null)
											{
												nullable = soundPushResult;
												bool flag4_2 = false;
												if ( nullable.GetValueOrDefault() == flag4_2
													&& nullable.HasValue
													)
												{
													break;
												}
												continue;
											}
										}
									}
								}
								else
								{
									// Any other item type ends the receiver after a message with
									// no footage and no link. The return still disposes the sync
									// reader and runs the finally block.
									ArchiveFramesMessage emptyMessage = new ArchiveFramesMessage
										( parameters.SessionId
										, FrameTypes.Video
										, null
										, null
										);
									FramesDistributor.SendMessage(emptyMessage);

									return;
								}
							}
						}
						else
						{
							break;
						}
					}
				}
			}
			return;
		}
		catch (Exception ex)
		{
			// parameters is non-null here, since the null case returned before the try.
			ErrorReporter.LogError
				( ex
				, "sdffsdfпрkkgfgdf,dfggf"
				);
			FramesDistributor.SendMessage(new ArchiveFramesMessage(parameters.SessionId, FrameTypes.Video, null, null));
		}
		finally
		{
			// Runs on every exit from the try: normal return, loop end or exception.
			FramesDistributor.SetCompleted(true);
		}
	}
	

	/// <summary>
	/// Maps each known channel type to its archive type; any other value yields ArchiveTypes.Video,
	/// the same as MAX_QUALITY_VIDEO.
	/// </summary>
	static ArchiveTypes GetArchiveType(ArchiveChannelType channelType)
	{
		ArchiveTypes ltype = ArchiveTypes.Video;
		if (channelType == ArchiveChannelType.MAX_QUALITY_VIDEO)
		{
			ltype = ArchiveTypes.Video;
		}
		else if (channelType == ArchiveChannelType.OPERATIONAL_VIDEO)
		{
			ltype = ArchiveTypes.OPERATIONAL;
		}
		else if (channelType == ArchiveChannelType.COMMON_VIDEO)
		{
			ltype = ArchiveTypes.COMMON_VIDEO;
		}
		else if (channelType == ArchiveChannelType.AUDIO)
		{
			ltype = ArchiveTypes.AUDIO;
		}
		return ltype;
	}

	
	void InitFrameLists()
	{
		_rawVideoFrames = new System.Collections.Generic.List<RawFrameWrapper>();
		_videoFrameLinks = new System.Collections.Generic.List<FrameLink>();
		_rawSoundFrames = new System.Collections.Generic.List<RawFrameWrapper>();
		_soundFrameLinks = new System.Collections.Generic.List<FrameLink>();
	}


	bool? ReadNextItem
		( ArchiveFramesReceiverParams parameters, DataQueue<object> queue, int timeoutMs, ref object item
		)
	{
		// When the distributor is not ready, this sleeps IdleSleepInterval and returns null
		// without touching the queue, so the caller retries.
		if (! FramesDistributor.CanAcceptFrames())
		{
			System.Threading.Thread.Sleep(IdleSleepInterval);
			return null;

		}

		item = queue.Dequeue(timeoutMs);

		// A null from Dequeue counts as a timeout: an empty message is sent, and false ends the
		// caller's loop.
		if (item == null)
		{
			FramesDistributor.SendMessage(new ArchiveFramesMessage(parameters.SessionId, FrameTypes.Video, null, null));

			return false;
		}
		
		return true;
	}


	bool? ReadVideoFrameLink
		( ArchiveFramesReceiverParams parameters, DataQueue<object> queue, int timeoutMs, ref object item
		)
	{
		if (IsStopping)
			return false;

		// The frame is stored before its link is checked, so on failure it stays in the list.
		_rawVideoFrames.Add(item as RawFrameWrapper);

		item = queue.Dequeue(timeoutMs);


		// The next queued item must be this frame's FrameLink. Anything else, including a null
		// after timeout, sends an empty message and returns false.
		if (item is FrameLink)
		{

			FrameLink link = item as FrameLink;

			_videoFrameLinks.Add(link);

		}
		else
		{

			FramesDistributor.SendMessage(new ArchiveFramesMessage(parameters.SessionId, FrameTypes.Video, null, null));

			return false;
		}

		return true;
	}


	bool? ReadSoundFrameLink
		( ArchiveFramesReceiverParams parameters, DataQueue<object> queue, int timeoutMs, ref object item
		)
	{
		if (IsStopping)
			return false;

		// Same pairing rule as ReadVideoFrameLink, kept in the sound lists.
		_rawSoundFrames.Add(item as RawFrameWrapper);


		item = queue.Dequeue(timeoutMs);

		if (item is FrameLink)
		{
			_soundFrameLinks.Add(item as FrameLink);
		}
		else
		{
			FramesDistributor.SendMessage(new ArchiveFramesMessage(parameters.SessionId, FrameTypes.Video, null, null));

			return false;
		}

		return true;
	}


	bool? PushVideoFrames
		( ServerTransferDataSplitter splitter, ArchiveFramesReceiverParams parameters
		)
	{


		// End of video data sends a final message with the trailing true argument and stops the
		// loop without flushing pending video frames.
		if (splitter.IsEndOfData == true)
		{

			FramesDistributor.SendMessage(new ArchiveFramesMessage(parameters.SessionId, FrameTypes.Video, null, null, true));
			

			return false;
		}

		bool RaFrFrIsPush = false;
		// With no pending frames nothing is sent, and RaFrFrIsPush stays false, so
		// OneVideoFrameOnly does not end the loop yet.
		if (_rawVideoFrames.Any<RawFrameWrapper>())
		{
			// Example: three buffered frames with links L1, L2 and L3 go out as one FrameRef of
			// three frames tagged with L3.
			FrameRef footage = new FrameRef
				( _rawVideoFrames.ToArray()
				, parameters.ChannelId
				);
			using (ArchiveFramesMessage packet = new ArchiveFramesMessage
						( parameters.SessionId
						, FrameTypes.Video
						, footage
						, _videoFrameLinks.Last<FrameLink>()
						))
			{
				FramesDistributor.SendMessage(packet);

				RaFrFrIsPush = true;

			}
		}
		
		// Cleared even when nothing was sent.
		ClearVideoFrames();
		if (RaFrFrIsPush && parameters.OneVideoFrameOnly)
		{
			return false;
		}


		return true;
	}

	bool? PushSoundFrames
		( ServerTransferDataSplitter splitter, ArchiveFramesReceiverParams parameters
		)
	{
		// The sound end-of-data marker does not stop the loop: video may still follow it, and
		// only video's end-of-data ends the read. An empty batch sends nothing.
		if (splitter.IsEndOfData != true && _rawSoundFrames.Any<RawFrameWrapper>())
		{
			FrameRef footage = new FrameRef
				( _rawSoundFrames.ToArray()
				, parameters.ChannelId
				);
			using (ArchiveFramesMessage packet = new ArchiveFramesMessage
						( parameters.SessionId
						, FrameTypes.Sound
						, footage
						, _soundFrameLinks.Last<FrameLink>()
						))
			{
				FramesDistributor.SendMessage(packet);
			}
			
			ClearSoundFrames();
		}


		return true;
	}



	/// <summary>
	/// Calls DelConsumersForIEnumerable on the buffered frames before the lists drop them, then
	/// empties frames and links together so their pairing stays aligned.
	/// </summary>
	void ClearVideoFrames()
	{
		RawFramesExtensions.DelConsumersForIEnumerable(_rawVideoFrames);
		_rawVideoFrames.Clear();
		_videoFrameLinks.Clear();
	}
	void ClearSoundFrames()
	{
		RawFramesExtensions.DelConsumersForIEnumerable(_rawSoundFrames);
		_rawSoundFrames.Clear();
		_soundFrameLinks.Clear();
	}
}
