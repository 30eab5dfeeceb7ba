using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using SymeZo;

// The client's parts of a cross-camera search, as their callers use them (065's CrossCameraTrackingClient,
// CrossCameraSearchBase, FrameSearchStep, IndexatorPatternSearchStep, GroupFrameSearcher, FramePartPositionCalculator).

/// <summary>
/// A client's tracking of an object over the cameras (CrossCameraTrackingClient): it decodes the pictures of the
/// frame parts it found (FrameDecoder).
/// </summary>
public abstract class CameraTrackingBase
{
    protected static readonly FramePartPictureDecoder FrameDecoder = new FramePartPictureDecoder();
}

/// <summary>The pictures of found frame parts as decoded frames: each part's object picture, with its time and size.</summary>
public class FramePartPictureDecoder
{
    /// <summary>A part whose picture has not been read yet (no pixels) gives none.</summary>
    public List<DecodedFrame> DecodeFrames(List<FramePartWithReqId> frameParts)
    {
        var frames = new List<DecodedFrame>();
        foreach (var part in frameParts)
        {
            var bitmap = part.MotionObjectFrame;
            if (bitmap != null && bitmap.Data != null)
                frames.Add(new DecodedFrame(bitmap.Data, bitmap.GetTimestamp(), bitmap.Width, bitmap.Height));
        }
        return frames;
    }
}

/// <summary>A part of the archive a tracking search looks through (CrossCameraSearchBase, one step of it).</summary>
public abstract class ArchivedPart
{
}

/// <summary>An object found by a tracking search, kept in the track in order of its time.</summary>
public abstract class ExcludedObject
{
    public abstract DateTime GetTime();

    /// <summary>The channel the part was seen on (the plan timeline groups a track's parts by it).</summary>
    public abstract Guid GetChannelId();
}

/// <summary>A found frame part as the track keeps it: its time is its link's.</summary>
public class SearchFrameWrapper : ExcludedObject
{
    public SearchFrameWrapper(FramePartWithReqId framePart)
    {
        FramePart = framePart;
    }

    public FramePartWithReqId FramePart { get; private set; }

    public override DateTime GetTime()
    {
        return FramePart.Link.timestmp;
    }

    public override Guid GetChannelId()
    {
        return FramePart.Link.srcid;
    }

    public static FramePartWithReqId GetFramePart(ExcludedObject item)
    {
        return ((SearchFrameWrapper)item).FramePart;
    }
}

/// <summary>A search's answer as it is queued to the client: reqId names the request it answers.</summary>
public class DataWithReqId
{
    public Guid reqId;

    public DataWithReqId(Guid reqId)
    {
        this.reqId = reqId;
    }
}

/// <summary>
/// A frame part a search request found (Link; null in an answer that only tells the search's state), the picture of its
/// object (MotionObjectFrame) and the search's state when it was found (SearchStatus).
/// </summary>
public class FramePartWithReqId : DataWithReqId
{
    public FramePartWithReqId(Guid reqId, FramePartLink link)
        : base(reqId)
    {
        Link = link;
    }

    public FramePartLink Link { get; private set; }

    public DecodedBitmap MotionObjectFrame { get; set; }

    public ArchiveFramePartResultStatus SearchStatus { get; set; }
}

/// <summary>Where a newly found frame part goes among the parts found before.</summary>
public interface IFramePartIndexer
{
    int GetInsertIndex(FramePartWithReqId fpr, List<FramePartWithReqId> parts);
}

/// <summary>A picture of a channel at a time.</summary>
public interface IMotionFrame
{
    Guid GetChannelId();

    DateTime GetTimestamp();
}

/// <summary>
/// The picture of a found object: its channel and time, and its pixels (Data, Width x Height, Stride bytes a row);
/// no pixels while the picture has not been read from the archive.
/// </summary>
public class DecodedBitmap : IMotionFrame
{
    private readonly Guid _channelId;
    private readonly DateTime _timestamp;

    public DecodedBitmap(Guid channelId, DateTime timestamp)
    {
        _channelId = channelId;
        _timestamp = timestamp;
    }

    public DecodedBitmap(Guid channelId, DateTime timestamp, byte[] data, int width, int height, int stride)
        : this(channelId, timestamp)
    {
        Data = data;
        Width = width;
        Height = height;
        Stride = stride;
    }

    public byte[] Data { get; private set; }

    public int Width { get; private set; }

    public int Height { get; private set; }

    public int Stride { get; private set; }

    public Guid GetChannelId()
    {
        return _channelId;
    }

    public DateTime GetTimestamp()
    {
        return _timestamp;
    }
}

/// <summary>The track a found frame part starts (CrossCameraSearchBase.CreateFrameTrack).</summary>
public interface IFrameTrack
{
}

public class FrameTrack : IFrameTrack
{
    private readonly FramePartWithReqId _framePart;

    public FrameTrack(FramePartWithReqId framePart)
    {
        _framePart = framePart;
    }
}

/// <summary>Cuts the object a frame part link points at out of the decoded frame.</summary>
public class MotionObjectExtractor
{
    /// <summary>
    /// The link's rectangle (parts of the frame) of the frame's pixels, as the object's picture of the link's channel and
    /// time. The search's longest duration (the third argument) is kept by nothing.
    /// </summary>
    public DecodedBitmap ExtractMotionObjectFrame(DecodedVideoFrame frame, FramePartLink link, double maxSearchDuration)
    {
        var pixels = frame.GetBytes();
        var bytesPerPixel = frame.Stride / Math.Max(1, frame.ResolutionX);
        var left = Math.Max(0, Math.Min(frame.ResolutionX - 1, (int)(link.position.X * frame.ResolutionX)));
        var top = Math.Max(0, Math.Min(frame.ResolutionY - 1, (int)(link.position.Y * frame.ResolutionY)));
        var width = Math.Max(1, Math.Min(frame.ResolutionX - left, (int)Math.Ceiling(link.position.Width * frame.ResolutionX)));
        var height = Math.Max(1, Math.Min(frame.ResolutionY - top, (int)Math.Ceiling(link.position.Height * frame.ResolutionY)));
        var stride = width * bytesPerPixel;
        var data = new byte[stride * height];
        for (var row = 0; row < height; row++)
            Buffer.BlockCopy(pixels, (top + row) * frame.Stride + left * bytesPerPixel, data, row * stride, stride);
        return new DecodedBitmap(link.srcid, link.timestmp, data, width, height, stride);
    }
}

/// <summary>A search's end: whether it found what it looked for.</summary>
public delegate void SearchCompletedCallback(bool found);

/// <summary>The outcome of a tracking's start (CrossCameraTrackingClient).</summary>
public delegate void SearchResultHandler(Gardalor.Analysis.CrossCameraTracking.TrackingResult result);

/// <summary>The links a search step collected: the step's source object's link, the links found, the track's links.</summary>
public delegate void LinksCollectedHandler(FramePartLink sourceLink, List<FramePartLink> collectedLinks, List<FramePartLink> trackLinks);

namespace Gardalor.Analysis.CrossCameraTracking
{
    /// <summary>Which way a tracking step searches from the track found so far.</summary>
    public enum CrossCameraTrackingStepSearchDirection
    {
        PreviousPart,
        NextPart
    }

    /// <summary>How fast a tracking lowers its likeness threshold when it finds nothing (one rate, the default).</summary>
    public enum ThresholdDecreaseRate
    {
        Default
    }

    /// <summary>
    /// The outcome of a tracking's start as the client's handler gets it: the links of the start frame (FrameParts, null
    /// when none came), whether the server was not reached or could not be understood, and what the start asked for.
    /// </summary>
    public class TrackingResult
    {
        public List<FramePartLink> FrameParts { get; set; }

        public bool IsConnectionError { get; set; }

        public bool IsServerIncompatible { get; set; }

        public DateTime OriginalFrameUtcTime { get; set; }

        public CrossCameraTrackingStartSearchDirection SearchDirection { get; set; }
    }
}

namespace Gardalor.ClientServer
{
    /// <summary>A server's answer the client cannot read: the server is not compatible with it.</summary>
    public class ServerRequestDeserializationException : Exception
    {
    }
}
