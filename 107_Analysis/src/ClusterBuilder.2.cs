using System.Collections.Generic;
using Gardalor;
using Gardalor.Analysis;

// ReSharper disable once CheckNamespace
public delegate List<ClusterMember> ClusterBuilder(
    int objix,
    ImageData image,
    MotionMap clsObjectMap,
    ClusterTopology topology,
    int maxClusters,
    BackgroundImage backgroundImage);
