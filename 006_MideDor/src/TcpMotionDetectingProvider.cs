/// <summary>
/// Motion-detecting provider over TCP: Start calls a base helper with 80, initialises the detector
/// only when camera motion detection is enabled, stores the resolver's TCP port in portNumber, then
/// lets the base open the session on it; Stop frees the detector under the same flag before closing
/// the session.
/// </summary>
public class TcpMotionDetectingProvider :
    MotionDetectingStreamBase
{
    #region Поля.

    private readonly SurveonPortResolver
        portResolver;

    #endregion

    #region Конструктор.

    public TcpMotionDetectingProvider(
        Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
        Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        portResolver = new SurveonPortResolver(
            ConParams);
    }

    #endregion

    #region Инициалиализация / Освобождение ресурсов (пока открываем потоки).

    protected override bool Start()
    {
        _QpUACdk7QAagP7xAmWptsUUACEV(80);

        if (conParams.IsCamMDEnabled)
        {
            // Include Motion Detection
            motionDetector.Initialize();
        }

        // подобрать для потока порт
        portNumber =
            portResolver._tRsmTvsavOPnY2K5HxoGEetnv7J(
                MideDor.DevCon.Surveon.Models.SurveonPortType.TCP);
        // остальное - как у базового класса

        return base.Start();
    }

    protected override void Stop()
    {
        // Uses the flag Start checked, so FreeResources pairs with Initialize.
        if (conParams.IsCamMDEnabled
            && motionDetector != null)
        {
            motionDetector.FreeResources();
        }

        base.Stop();
    }

    #endregion
}
