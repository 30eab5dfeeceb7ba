using System;

/// <summary>
/// The time steps of 107's CrossCameraStartLinkFinder (values chosen, nothing fixes them): SearchStep, one
/// frame interval at 25 frames a second, is the distance to a neighbouring frame and the unit of its widening searches;
/// NeighbourhoodInterval, one second each side of a frame, is where the indexed links that give the frame's regions are
/// looked for.
/// </summary>
internal static class GroupingConstants
{
    public static readonly TimeSpan SearchStep = TimeSpan.FromMilliseconds(40);

    public static readonly TimeSpan NeighbourhoodInterval = TimeSpan.FromSeconds(1);
}
