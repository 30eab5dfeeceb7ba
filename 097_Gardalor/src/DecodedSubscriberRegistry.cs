/*
 * Holds the last decoded frame and the subscribers, keyed by channel id, that should receive it
 * again as a repeated frame. Callers store the frame, register subscribers and prune inactive
 * ones, then call DispatchDecodedFrames. Dispatching sends the stored frame to every registered
 * subscriber and then empties the registry, so registration must be redone before each dispatch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.DecodingSystem;
using Gardalor.RealTimeFrameProviding;

// ReSharper disable once CheckNamespace
internal class DecodedSubscriberRegistry : IDisposable
{
    private readonly ObjectKeeper<BufferKey> _lastDecodedVideoKeeper = new ObjectKeeper<BufferKey>(null);
    private readonly ConcurrentDictionary<Guid, Subscriber> _decSubscribers = new ConcurrentDictionary<Guid, Subscriber>();

    public int SubscriberCount
    {
        get { return _decSubscribers.Count; }
    }

    public void Dispose()
    {
        _lastDecodedVideoKeeper.ClearObject();
        _decSubscribers.Clear();
    }

    public bool ContainsSubscriber(Guid channelId)
    {
        return _decSubscribers.ContainsKey(channelId);
    }

    /// <summary>
    /// Registers only when the old list has at least two entries and the new subscriber has
    /// post-decoding parameters; TryAdd keeps the first subscriber for a channel id.
    /// </summary>
    public void RegisterSubscriber(Subscriber containerToAdd, List<Subscriber> oldSubscribers)
    {
        if (oldSubscribers.Count < 2)
            return;

        if (containerToAdd.Request.DecodingSubscriberParams.PostDecodingParameters != null)
            _decSubscribers.TryAdd(containerToAdd.Request.ChannelId, containerToAdd);
    }

    public void SetLastDecodedFrame(BufferKey videoData)
    {
        _lastDecodedVideoKeeper.SetObject(videoData);
    }

    /// <summary>
    /// Ids are collected first and removed in a second pass, dropping every channel no longer among
    /// the actual subscribers.
    /// </summary>
    public void RemoveCompletedSubscribers(List<Subscriber> actualSubscribers)
    {
        var itemsToRemove = new List<Guid>();

        foreach (var item in _decSubscribers)
        {
            if (actualSubscribers.All(como => como.Request.ChannelId != item.Key))
                itemsToRemove.Add(item.Key);
        }
            
        foreach (var id in itemsToRemove)
        {
            Subscriber decSub;
            _decSubscribers.TryRemove(id, out decSub);
        }
    }

    public void DispatchDecodedFrames()
    {
        try
        {
            // Takes a copy from the keeper that is disposed when the block ends; if no frame was
            // stored, nothing is sent.
            using (var lastVideo = _lastDecodedVideoKeeper.GetObjectCopy())
            {
                if (lastVideo == null)
                {
                    return;
                }
                foreach (var pair in _decSubscribers)
                {
                    var subscriber = pair.Value;
                    var videoToSend = lastVideo;
                    // GDI frames are cropped to each subscriber's ScaledWidth by ScaledHeight;
                    // subscribers without post-decoding parameters, or frames that are not a
                    // SharedFrameView, are skipped, and other formats go out unchanged.
                    if (((IVideoFrameInfo)lastVideo).Format == McPixelFormats.Gdi)
                    {
                        var convertParams = subscriber.Request.DecodingSubscriberParams.PostDecodingParameters;
                        if (convertParams == null)
                            continue;
                        var scaledSize = new Int32Size(convertParams.ScaledWidth, convertParams.ScaledHeight);

                        var convertedLastVideo = (lastVideo as SharedFrameView)?.Crop(scaledSize);
                        if (convertedLastVideo == null)
                            continue;
                        videoToSend = convertedLastVideo;
                    }

                    subscriber.Frames.OnFrameDecoded(DecodedFrameStatus.FrameRepeated, (IDecodedFrame)videoToSend);
                }
            }
        }
        finally
        {
            // Clearing in finally empties the registry even if sending throws, so each
            // registration is served at most once.
            _decSubscribers.Clear();
        }
    }
}
