using System;
using System.Collections.Generic;
using Gardalor.ClientServer;

namespace Gardalor.Analysis.NeuroTracking
{
    /// <summary>
    /// A client's request to keep the outcome of a tracking for training (TrackingResultSaveRequestProcessor): the
    /// tracked object's comparisons with the candidates it was shown.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class TrackingResultSaveRequest : ServerRequest
    {
        public TrackingResultSaveRequest(string serverUrl, Guid channelId, AuthInfo authInfo, TrackingResult result)
            : base(serverUrl, authInfo)
        {
            ChannelId = channelId;
            Result = result;
        }

        public TrackingResult Result { get; private set; }
    }

    /// <summary>The tracked object and how alike each candidate was found to it (the object itself first).</summary>
    [Serializable]
    [GardalorSerializable]
    public class TrackingResult
    {
        public Guid TargetID;

        public List<NeuroComparison> Results;
    }

    /// <summary>One candidate of a tracking and its likeness to the tracked object.</summary>
    [Serializable]
    [GardalorSerializable]
    public class NeuroComparison
    {
        public NeuroSample NSample;

        public double Result;
    }

    /// <summary>An object a tracking compared: its clusters, or the stored index they are made from.</summary>
    [Serializable]
    [GardalorSerializable]
    public abstract class NeuroSample
    {
        public Guid ObjectID;
    }

    /// <summary>An object as its stored index (the bytes of its frame part's link).</summary>
    [Serializable]
    [GardalorSerializable]
    public class IndexClusters : NeuroSample
    {
        public byte[] Index;
    }

    /// <summary>An object as the colour clusters of its parts.</summary>
    [Serializable]
    [GardalorSerializable]
    public class ObjectClusters : NeuroSample
    {
        public List<PartCluster> Clusters;
    }

    /// <summary>A colour cluster of an object's part: the part, the cluster's share and place, and its colour.</summary>
    [Serializable]
    [GardalorSerializable]
    public class PartCluster
    {
        public int Part;
        public double Size;
        public double X;
        public double Y;
        public double L;
        public double a;
        public double b;
    }
}
