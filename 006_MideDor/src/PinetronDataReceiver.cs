/*
 * Reads one HTTP response stream, splits it into channel-tagged chunks with StreamPacketParser,
 * and copies each chunk into every subscriber queue registered for that channel. Connect must
 * succeed before Subscribe, because Subscribe throws while the receiver is not connected. The
 * first Subscribe starts a single worker thread that runs ReceiveLoop, and the last Unsubscribe
 * stops it. When parsing ends or fails, the connected flag is cleared and ConnectionLost is
 * raised. In stream-timestamp mode, OnChunk also sleeps between chunks so that delivery follows
 * stream time divided by speed.
 */
using Gardalor;
using System;
using System.Collections.Generic;
using System.Net;

/// <summary>
/// Holds one chunk copy with either its stream timestamp or the UtcNow time at receipt, depending
/// on the receiver's mode; the consumer disposes Data after decoding.
/// </summary>
public class TimestampedPayload
{
  public readonly DateTime Timestamp;
  public readonly Gardalor.IReferencedBytes Data;

  public TimestampedPayload(
    DateTime timestamp,
    Gardalor.IReferencedBytes data)
  {
    this.Timestamp = timestamp;
    this.Data = data;
  }
}

public class PinetronDataReceiver
{
  private readonly
  Dictionary<Guid, PinetronDataReceiver.Subscription>
  _subscriptions =
    new Dictionary<Guid, PinetronDataReceiver.Subscription>();
  private HttpWebRequest _request;
  private HttpWebResponse _response;
  private System.IO.Stream _stream;
  private WorkerThread _worker;
  private bool _useStreamTimestamps;
  private DateTime? _lastFrameTime;
  private double _speed;
  /// <summary>
  /// Only Stop sets this, and nothing resets it; ClearSources checks it to decide whether to drop
  /// the receiver from the shared table.
  /// </summary>
  public volatile bool IsStopped;
  private bool _isConnected;
  private IBytesMemoryManager _memoryManager;
  /// <summary>
  /// Tick count at the end of the last pacing step, so the next pause subtracts time already spent
  /// between chunks.
  /// </summary>
  private int _lastTick = Environment.TickCount;

  public PinetronDataReceiver(
    IBytesMemoryManager memoryManager,
    bool useStreamTimestamps,
    double speed)
  {
    this._memoryManager = memoryManager;
    this._useStreamTimestamps = useStreamTimestamps;
    this._speed = speed;
  }

  /// <summary>
  /// A duplicate id makes Dictionary.Add throw; StartWorker runs inside the lock, so concurrent
  /// subscribers cannot start two workers.
  /// </summary>
  public void Subscribe(
    Guid id,
    int channel,
    Basic.Queues.DataQueue<TimestampedPayload> queue)
  {
    lock (this._subscriptions)
    {
      if (!this._isConnected)
        throw new Basic.Device.CameraService.SubStreamException("PinetronDataReceiver не проинициализирован");
      this._subscriptions.Add(id, new PinetronDataReceiver.Subscription(channel, queue));
      this.StartWorker();
    }
  }

  /// <summary>
  /// Stop runs outside the lock, and only when no subscriptions remain, so a receiver shared by
  /// several sources keeps streaming for the others.
  /// </summary>
  public void Unsubscribe(Guid id)
  {
    lock (this._subscriptions)
    {
      this._subscriptions.Remove(id);
      if (this._subscriptions.Count != 0)
        return;
    }
    this.Stop();
  }

  public bool Connect(
    string url,
    NetworkCredential credential,
    int timeout)
  {
    try
    {
      // Serializes concurrent Connect calls; a later caller sees the connected flag and returns
      // true without opening a second request.
      lock (this)
      {
        if (this._isConnected)
          return true;
        this._request = (HttpWebRequest) WebRequest.Create(url);
        this._request.Method = "GET";
        this._request.UserAgent = ClientInfo.UserAgent;
        this._request.Timeout = timeout;
        this._request.ReadWriteTimeout = timeout;
        if (ClientInfo.IsProxyDisabled())
          this._request.Proxy = null;
        // Digest credentials are bound only to the scheme, host and port of the URL; with an empty
        // user name and password, no credentials are attached.
        if (!string.IsNullOrEmpty(credential.UserName) || !string.IsNullOrEmpty(credential.Password))
        {
          Uri uri = new Uri(url);
          CredentialCache credentialCache = new CredentialCache();
          credentialCache.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", credential);
          this._request.Credentials = credentialCache;
        }
        Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + url);
        this._response = (HttpWebResponse) this._request.GetResponse();
        try
        {
          this._stream = this._response.GetResponseStream();
          // The first 1144 bytes are consumed here, before the packet reader starts. A stream that
          // ends before 1144 bytes counts as a failed connection.
          byte[] buffer = new byte[1144];
          int num = 0;
          int read;
          while (num < 1144 && (read = this._stream.Read(buffer, num, 1144 - num)) > 0)
            num += read;
          if (num < 1144)
            return false;
          this._isConnected = true;
          return true;
        }
        finally
        {
          // On a short header the response is closed here; failures from GetResponse or Read are
          // logged by the outer catch and return false.
          if (!this._isConnected)
            this._response.Close();
        }
      }
    }
    catch (Exception ex)
    {
      Logger.Log(ex.Message);
      return false;
    }
  }

  private void StartWorker()
  {
    if (this._worker != null)
      return;
    this._worker = WorkerThread.Start(new ListenHandler(this.ReceiveLoop), "PinetronDataReceiver");
  }

  /// <summary>
  /// IsStopped is set even when no worker exists. Closing the response ends the parser's blocking
  /// read, so the worker can finish; the join waits up to 5 seconds.
  /// </summary>
  private void Stop()
  {
    this.IsStopped = true;
    if (this._worker == null)
      return;
    if (this._response != null)
      this._response.Close();
    this._worker.Stop();
    this._worker.JoinWithTimeout(5000);
    this._worker = null;
  }

  /// <summary>
  /// Whether Parse returns at end of stream or throws, control falls through to clearing the
  /// connection flag and raising ConnectionLost, which sets the stop flag of each source listening
  /// for it; the outer catch keeps handler failures off the thread.
  /// </summary>
  private void ReceiveLoop(ThreadContext context)
  {
    try
    {
      try
      {
        StreamPacketParser reader = new StreamPacketParser(this._stream, new Action<Basic.Data.ByteDataChunk, int, DateTime>(this.OnChunk));
        reader.Parse();
      }
      catch (Exception ex)
      {
        Logger.Log(ex.Message);
      }
      this._isConnected = false;
      EventHandler handler = this.ConnectionLost;
      if (handler == null)
        return;
      handler(this, new EventArgs());
    }
    catch (Exception ex)
    {
      ErrorLogger.LogError(ex, "Error while processing lost connection");
    }
  }

  private void OnChunk(
    Basic.Data.ByteDataChunk chunk,
    int channel,
    DateTime timestamp)
  {
    // Null or empty chunks are neither queued nor counted for pacing.
    if (chunk == null || chunk.Length == 0)
      return;
    lock (this._subscriptions)
    {
      foreach (PinetronDataReceiver.Subscription subscription in
      this._subscriptions.Values)
      {
        if (subscription.Channel == channel)
          subscription.Queue.Enqueue(new TimestampedPayload(this._useStreamTimestamps ? timestamp : DateTime.UtcNow, this._memoryManager.CreateReferencedBytesFrom(chunk.Buffer, chunk.BeginOffset, chunk.Length)));
      }
    }
    if (!this._useStreamTimestamps)
      return;
    if (!this._lastFrameTime.HasValue)
    {
      this._lastFrameTime = new DateTime?(timestamp);
    }
    else
    {
      // Example: stream timestamps 200 ms apart at speed 2 give a 100 ms gap; if 30 ms passed
      // since the last tick, the thread sleeps 70 ms. A pause is capped at 1000 ms, and Math.Abs
      // makes a backward timestamp count like a forward one.
      double frameGapMs = Math.Abs((timestamp - this._lastFrameTime.Value).TotalMilliseconds) / this._speed;
      this._lastFrameTime = new DateTime?(timestamp);
      int tickCount = Environment.TickCount;
      int elapsedMs = Math.Abs(tickCount - this._lastTick);
      int millis = (int) (frameGapMs - elapsedMs);
      if (millis > 0)
      {
        if (millis > 1000)
          millis = 1000;
        ThreadHelper.SleepSafely(millis);
      }
      // Read after the sleep, so the next gap is measured from the end of this pause.
      this._lastTick = Environment.TickCount;
    }
  }

  public event EventHandler ConnectionLost;

  private class Subscription
  {
    public readonly int Channel;
    public readonly Basic.Queues.DataQueue<TimestampedPayload> Queue;

    public Subscription(
      int channel,
      Basic.Queues.DataQueue<TimestampedPayload> queue)
    {
      this.Channel = channel;
      this.Queue = queue;
    }
  }
}
