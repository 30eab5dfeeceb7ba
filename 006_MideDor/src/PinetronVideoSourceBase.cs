/*
 * Base for Pinetron camera sources. Live instances share one PinetronDataReceiver per host, port
 * and path through a static table, while each archive instance gets its own receiver under a fresh
 * GUID key. OpenStream asks info.cgi for the channel count, builds the URL with a hex channel
 * mask, gets or creates the receiver, connects it and subscribes this instance's queue for its
 * channel. PlaybackLoop drains that queue into a decoder and stamps each decoded frame with the
 * payload timestamp before pushing it. ConnectionLost or ClearSources sets the stop flag that ends
 * the loop, and ClearSources also unsubscribes.
 */
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Device.CameraService;
using Basic.Queues;
using System;
using System.Collections.Generic;
using System.Threading;
using NalUnitValidator = H264VideoCodec;

public abstract class PinetronVideoSourceBase : CameraStreamBase
{
  private readonly
    VideoCodec2 _nalUnitValidator;
  private VideoStreamDecoder _frameSource;
  protected int TimeoutMilliseconds;
  /// <summary>
  /// Keyed by IP plus port; Item1 is a per-device lock object that keeps channel-count queries for
  /// one device from running at the same time.
  /// </summary>
  private static
    Dictionary<string, System.Tuple<object, int>>
    _channelCounts =
      new Dictionary<string, Tuple<object, int>>();

  private static
    Dictionary<string, PinetronDataReceiver>
    _receivers =
      new Dictionary<string, PinetronDataReceiver>();

  private int _channel;
  private bool _stopRequested;
  private PinetronDataReceiver
  _receiver;

  /// <summary>
  /// Set from each payload before Submit; OnFrameDecoded copies it onto frames the decoder raises.
  /// </summary>
  private DateTime _currentTimestamp;
  private double _speed;
  private Guid
    _subscriptionId =
      System.Guid.NewGuid();

  /// <summary>
  /// Bounded buffer between the receiver thread and PlaybackLoop.
  /// </summary>
  private DataQueue<TimestampedPayload>
    _queue =
      new DataQueue<TimestampedPayload>(32, false, false);

  public PinetronVideoSourceBase(
    ConnectionParameters conParams,
    SubStreamParameters subParams)
    : base(conParams, subParams)
  {
    this.Initialize(conParams);
    // Validation is off unless the usenalunitvalidation parameter enables it; the archive
    // constructor always turns it off.
    bool useValidation =
      this.GetAdditionalParam("usenalunitvalidation", false);
    this._nalUnitValidator =
      new NalUnitValidator(useValidation);
  }

  public PinetronVideoSourceBase(
    ConnectionParameters conParams,
    ArchiveSubStreamParameters subParams)
    : base(conParams, subParams)
  {
    this._speed = subParams.Speed;
    this.Initialize(conParams);
    this._nalUnitValidator =
      new NalUnitValidator(false);
  }

  private void Initialize(ConnectionParameters conParams)
  {
    // On multi-channel servers the number is reduced by one and clamped at zero: ChannelNum 3
    // becomes 2, and 0 stays 0.
    this._channel =
      conParams.ChannelNum;
    if (conParams.IsMultiChannelServer)
    {
      this._channel--;
      if (this._channel < 0)
        this._channel = 0;
    }
    // 15 s, or 45 s for narrow connections; it is passed to Connect as both the request timeout
    // and the read timeout.
    this.TimeoutMilliseconds = 15000;
    if (!this.IsNarrow)
      return;
    this.TimeoutMilliseconds *= 3;
  }

  protected virtual void OnFrameDecoded(
    Gardalor.Frames.Video.RawVideoFrame Frame)
  {
    Frame.TimeStamp =
      this._currentTimestamp;
    this.PushFrame(Frame);
  }

  private void OnConnectionLost(
    object sender,
    EventArgs e)
  {
    this._stopRequested = true;
  }

  protected void RequestStop() =>
    this._stopRequested = true;

  /// <summary>
  /// Returns -1 if the request fails or no line contains CameraCount; an unparsable value gives 0,
  /// because TryParse sets its output to 0 on failure. OpenStream fails on either result.
  /// </summary>
  private int GetChannelCount()
  {
    int result = -1;
    try
    {
      var lines =
      CameraHttpClient3.GetLines(credentials,
      $"http://{this.conParams.Address}/info.cgi");
      if (!(lines is null) && lines.Length != 0)
      {
        for (int index = 0; index < lines.Length; ++index)
        {
          if (lines[index].Contains("CameraCount"))
          {
            int.TryParse(StringParser.GetFieldValue(lines[index],
              ":",
              new char[1] { ' ' },
              new char[1] { ' ' }), out result);
            break;
          }
        }
      }
    }
    catch (Exception ex)
    {
      Logger.Log("Не удалось определить количество каналов. " +
        ex.Message);
    }
    return result;
  }

  protected override bool OpenStream(CancellationToken token)
  {
    string receiverKey;
    // Archive streams get a unique key so they never share a receiver; live streams share one per
    // IP, port and path.
    if (this.isArchive)
    {
      receiverKey = System.Guid.NewGuid().ToString();
    }
    else
    {
      receiverKey = this.ipAddress +
        this.port.ToString() +
        this.auxiliaryText;
    }
    int channelCount;
    // Makes sure the device entry exists under the table lock before the lookup below takes its
    // per-device lock.
    lock (_channelCounts)
    {
      if (!_channelCounts.TryGetValue(this.ipAddress + this.port.ToString(), out var tuple) || tuple == null)
      {
        channelCount = -1;
        _channelCounts.Add(this.ipAddress + this.port.ToString(), new Tuple<object, int>(new object(), channelCount));
      }
    }
    lock (_channelCounts[this.ipAddress + this.port.ToString()].Item1)
    {
      channelCount = this.GetChannelCount();
      lock (_channelCounts)
      {
        if (channelCount > 0 &&
          !_channelCounts.ContainsKey(this.ipAddress + this.port.ToString()))
        {
          _channelCounts.Add(this.ipAddress + this.port.ToString(), new Tuple<object, int>(new object(), channelCount));
        }
      }
    }
    if (channelCount <= 0)
      return false;
    // Live streams request every channel, so the shared receiver can serve any subscriber: 4
    // channels give 0xF, sent as "Channel=F". Archive requests only its own channel, so channel 2
    // gives 0x4.
    int channelMask = 0;
    if (!this.isArchive)
    {
      for (int index = 0; index < channelCount; ++index)
        channelMask |= 1 << index;
    }
    else
      channelMask |= 1 << this._channel;
    this.auxiliaryLabel =
      $"http://{this.ipAddress}:{this.port}{this.auxiliaryText}Channel={channelMask:X}";
    lock (_receivers)
    {
      // Order: reuse a receiver kept from an earlier open, else one in the table, else create one.
      // isArchive is passed as useStreamTimestamps, so only archive receivers pace delivery.
      if (this._receiver ==
        null &&
        !_receivers.TryGetValue(receiverKey,
          out this._receiver))
      {
        this._receiver =
          new PinetronDataReceiver(this.memoryManager,
          this.isArchive, this._speed);
        _receivers.Add(receiverKey,
          this._receiver);
      }
      this._receiver.ConnectionLost += new
        EventHandler(this.OnConnectionLost);
    }
    // Cleared before Connect so that a stop from an earlier session does not end the new playback;
    // a failed Connect returns before subscribing.
    this._stopRequested = false;
    if (!this._receiver.Connect(this.auxiliaryLabel,
        this.credentials, this.TimeoutMilliseconds))
      return false;
    // Must follow a successful Connect, because Subscribe throws otherwise; the first subscription
    // starts the receiver's worker.
    this._receiver.Subscribe(this._subscriptionId,
      this._channel, this._queue);
    return true;
  }

  protected override void ClearSources()
  {
    // Set first so PlaybackLoop exits even while the receiver is torn down.
    this._stopRequested = true;
    lock (_receivers)
    {
      if (this._receiver != null)
      {
        this._receiver.Unsubscribe(this._subscriptionId);
        this._receiver.ConnectionLost -= new
          EventHandler(this.OnConnectionLost);
        string str = null;
        // The receiver's key is removed only if Unsubscribe stopped it, meaning this was the last
        // subscriber; otherwise it stays for other instances.
        foreach (KeyValuePair<string, PinetronDataReceiver> pair in
          _receivers)
        {
          if (pair.Value ==
            this._receiver &&
            this._receiver.IsStopped)
          {
            str = pair.Key;
            break;
          }
        }
        if (!string.IsNullOrEmpty(str))
          _receivers.Remove(str);
        this._receiver = null;
      }
    }
  }

  /// <summary>
  /// A new decoder is made for each call. Dequeue waits up to 100 ms, so a null payload is skipped
  /// and the stop flag and token are checked again.
  /// </summary>
  protected override void PlaybackLoop(CancellationToken token)
  {
    this._frameSource =
      new VideoStreamDecoder(this.memoryManager);
    this._frameSource.FrameReceived += new
      Action<Gardalor.Frames.Video.RawVideoFrame>(this.OnFrameDecoded);
    while (!this._stopRequested &&
      !token.IsCancellationRequested)
    {
      TimestampedPayload payload =
        this._queue.Dequeue(100);
      if (payload != null)
      {
        this._currentTimestamp =
          payload.Timestamp;
        // Disposing the payload after Submit returns releases the copy made for this subscriber in
        // OnChunk.
        using (payload.Data)
          this._frameSource.
            Submit(payload.Data.Buffer,
              payload.Data.Offset,
              payload.Data.Length,
              true,
              this._nalUnitValidator);
      }
    }
  }
}
