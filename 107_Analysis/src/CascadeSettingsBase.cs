using System;
using CommonTools.Indexing;

/// <summary>
/// The analysis parameters a channel hands to an analysis scope (SetParameters/Configure); CascadeSettings is built
/// from them.
/// </summary>
public class CascadeSettingsBase
{
    public Guid ChannelId;

    public double ObjectActivationThreshold;

    public float MinScaleX = 0.01f;

    public float MaxScaleX = 1.0f;

    public float MinScaleY = 0.01f;

    public float MaxScaleY = 1.0f;

    public bool IsPreciseMode;

    public PerspectiveModel IntegralImageSource;

    public CamerasPositions CameraPositions;

    public double MinScore;
}
