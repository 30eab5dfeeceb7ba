using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Gardalor.Analysis.TrackerNS
{
    /// <summary>Which tracking the native channel runs (LibChannelParam.trackerType); the plug-ins' analysts choose it.</summary>
    public enum TrackerType
    {
        Local = 0,
        AlertsAndTracks = 1,
        Strict = 2,
        Analytics = 3,
        Hardware = 4
    }

    /// <summary>The tracking library's answer to a call.</summary>
    public enum ChannelErrors
    {
        NoError = 0,
        Error = 1
    }

    /// <summary>The bits of a group's (a track's) flags (GroupDescription.flags).</summary>
    public enum TrackFlagsBitIndex
    {
        /// <summary>The object is gone: its track closes.</summary>
        Lost = 0,
        TrackClosed = 1,
        /// <summary>The track is not handed on as it is: its raw blobs come too.</summary>
        TrkFlgDenyTrackExport = 2,
        /// <summary>The object has merged with the background (stands still).</summary>
        TF_CAPTION_SEQUENTED_TO_BG = 3
    }

    /// <summary>How a tracking channel is created.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ChannelOptions
    {
        public int channelNumber;
        public int width;
        public int height;
        public int internalImage;
        public int debugIface;
    }

    /// <summary>The channel's tracking parameters: sizes and speeds in 65000ths of the picture (CoordinateConverter).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LibChannelParam
    {
        public int minWidth;
        public int minHeight;
        public int maxWidth;
        public int maxHeight;
        public int maxSpeedX;
        public int maxSpeedY;
        public int needDebugPaint;
        public int flags;
        public int imageWidth;
        public int imageHeight;
        public int trackerType;
    }

    /// <summary>The parameters with the full picture's size.</summary>
    public class LibChannelParamWrapper
    {
        public LibChannelParam param;
        public int imageFullWidth;
        public int imageFullHeight;
    }

    /// <summary>The background the channel has learned at one pyramid level.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ChannelBackParams
    {
        public int pyrNo;
        public int width;
        public int height;
    }

    /// <summary>The channel's last result as a whole.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LibResult
    {
        public int groupsCount;
        public long time;
    }

    /// <summary>How many groups the last frame gave.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GroupsCount
    {
        public int groupsCount;
        public int needCheckCallbackParams;
        public int intensityMode;
        public long firstTime;
    }

    /// <summary>One group (a tracked object) of the last frame.</summary>
    [Serializable, GardalorSerializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct GroupDescription
    {
        public int id;
        public int blobCount;
        public int fullRawBlobsCount;
        public int contourLenght;
        public int flags;
        /// <summary>The motion object of the frame the group is (1-based; 0: none).</summary>
        public int motionObjectIndex;
        public long uniqueBlobID;
        public ushort realX;
        public ushort realY;
        public ushort realW;
        public ushort realH;
    }

    /// <summary>One place of a group's object: box in 65000ths of the picture, time as a file time.</summary>
    [Serializable, GardalorSerializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct Blob
    {
        public long ID;
        public ushort x;
        public ushort y;
        public ushort w;
        public ushort h;
        public long time;
        public int flags;
    }

    [Serializable, GardalorSerializable]
    public class BlobEx
    {
        public Blob Blob;

        /// <summary>The place is kept when the track is simplified (PolylineSimplifier).</summary>
        public bool IsGoodApproxBlob;

        public BlobEx(ref Blob blob)
        {
            Blob = blob;
        }
    }

    /// <summary>A group with its objects and contour (x, y pairs), as the channel gave it at one time.</summary>
    [Serializable, GardalorSerializable]
    public class GroupDescriptionEx
    {
        public GroupDescription Group;
        public readonly long Time;
        public List<BlobEx> AllObjects = new List<BlobEx>();
        public readonly List<BlobEx> RawObjects = new List<BlobEx>();
        public readonly List<int> Contour = new List<int>();

        public GroupDescriptionEx(GroupDescription group, long time)
        {
            Group = group;
            Time = time;
        }

        public void AddObject(BlobEx blob)
        {
            AllObjects.Add(blob);
        }

        public void AddRawObject(BlobEx blob)
        {
            RawObjects.Add(blob);
        }

        /// <summary>The group is taken as an object's track: it was seen at two places at least (value chosen).</summary>
        public bool IsAccepted
        {
            get { return AllObjects.Count >= 2; }
        }

        public bool IsFlagRaised(TrackFlagsBitIndex bit)
        {
            return (Group.flags & (1 << (int)bit)) != 0;
        }
    }

    /// <summary>What the tracking channel found on one frame (Time: the frame's file time).</summary>
    public class RecogResult
    {
        public readonly int Channel;
        public readonly long Time;
        public List<GroupDescriptionEx> Groups;
        public int intensityMode;
        public int needCheckParams;
        public long firstTime;

        public RecogResult(int channel, long time)
        {
            Channel = channel;
            Time = time;
        }

        public void AddGroup(GroupDescriptionEx group)
        {
            if (Groups == null)
                Groups = new List<GroupDescriptionEx>();
            Groups.Add(group);
        }
    }
}

