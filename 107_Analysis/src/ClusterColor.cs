using System;

/// <summary>
/// The base colours found in a colour cluster; a cluster can hold several.
/// </summary>
[Flags]
public enum ClusterColor
{
    Black = 1,
    White = 2,
    Gray = 4,
    Red = 8,
    Orange = 16,
    Yellow = 32,
    Green = 64,
    Cyan = 128,
    Blue = 256,
    Purpur = 512
}
