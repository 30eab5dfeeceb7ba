/*
 * Keeps one concurrent queue of drive configs per media description, created on first request. It
 * can also report the total number of queued items and whether a description has a queue yet.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;



internal class QueueRegistry : IChannelScanner
{
  private readonly ConcurrentDictionary<MediaDescription, ConcurrentQueue<DriveConfig>> queues = new ConcurrentDictionary<MediaDescription, ConcurrentQueue<DriveConfig>>();

  /// <summary>
  /// Enumerating a ConcurrentDictionary takes no lock, so the total can miss changes made while it
  /// is being counted.
  /// </summary>
  public int GetTotalCount() => queues.Sum(delegate (KeyValuePair<MediaDescription, ConcurrentQueue<DriveConfig>> slimQueue)
  {
    return slimQueue.Value.Count;
  });

  /// <summary>
  /// GetOrAdd creates the queue on first use, so HasChannel becomes true after the first
  /// GetChannelState call for that description.
  /// </summary>
  public ChannelState GetChannelState(MediaDescription slimQueueInfo) => new ChannelState(queues.GetOrAdd(slimQueueInfo, CreateQueue), slimQueueInfo);

  private ConcurrentQueue<DriveConfig> CreateQueue(MediaDescription a)
  {
    return new ConcurrentQueue<DriveConfig>();
  }

  public bool HasChannel(MediaDescription slimQueueInfo) => queues.ContainsKey(slimQueueInfo);
}
