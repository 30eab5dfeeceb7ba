/*
 * Signature for segmenting an object's image region into cluster summaries, using a motion map,
 * topology, background and maxClusters limit.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.Analysis;

public delegate List<ClusterSummary> SegmentClustersHandler(int objix, ImageData image, MotionMap clsObjectMap, RectangleBase topology, int maxClusters, BackgroundImage backgroundImage);
