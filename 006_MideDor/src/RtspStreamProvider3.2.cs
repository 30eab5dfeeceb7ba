/// <summary>
/// Stream provider whose Start calls a base helper with 80, sets Path from the resolver for the
/// sub-stream type and Port from its RTSP entry, then defers to StreamProviderBase.Start.
/// </summary>
public class RtspStreamProvider3 :
    StreamProviderBase
{
    #region Поля.

    private readonly SurveonPortResolver
        portResolver;

    #endregion

    #region Конструктор.

    public RtspStreamProvider3(
        Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
        Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Built once from ConParams and reused by every Start.
        portResolver = new SurveonPortResolver(
            ConParams);

        Logger2._ImkM8VyFcIdl6nuzOPEaZ1ckaoZ(false);
    }

    #endregion

    #region Инициалиализация / Освобождение ресурсов (пока открываем потоки).

    protected override bool Start()
    {
        _QpUACdk7QAagP7xAmWptsUUACEV(80);

        // Path and Port are assigned before base.Start runs.
        Path =
            portResolver._ti9H0mJDBtmNovP7GOXJHtG97uB(
                subParams.StreamType);

        Port =
            portResolver._tRsmTvsavOPnY2K5HxoGEetnv7J(
                MideDor.DevCon.Surveon.Models.SurveonPortType.RTSP);
        // остальное - как у базового класса

        return base.Start();
    }

    #endregion
}
