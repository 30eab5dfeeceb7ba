/// <summary>
/// Поток для камер PCD4K
/// </summary>
public class Pcd4kStreamSource : FrameStreamSource
{
    public const int OverrideValue = 36688;

    public Pcd4kStreamSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool TryStart()
    {
        // Для камер MideDor управляющий порт всегда 36688, проверить или установить порт не дает соответсвующий API
        SetPort(OverrideValue);
        // The port must be set before base.TryStart, which passes Port to the camera client.
        return base.TryStart();
    }
}
