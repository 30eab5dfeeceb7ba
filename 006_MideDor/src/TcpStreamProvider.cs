/// <summary>
/// Plain TCP provider: Start calls a base helper with 80, stores the resolver's TCP port in
/// portNumber, then calls base.Start; the base's OpenStream passes that portNumber to the
/// TcpStreamSession it builds.
/// </summary>
public class TcpStreamProvider :
    SurveonStreamProviderBase
{
    #region Поля.

    private readonly SurveonPortResolver
        portResolver;

    #endregion

    #region Конструктор.

    public TcpStreamProvider(
        Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
        Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Built once from ConParams; each Start asks it for the TCP port.
        portResolver = new SurveonPortResolver(
            ConParams);
    }

    #endregion

    #region Инициалиализация / Освобождение ресурсов (пока открываем потоки).

    protected override bool Start()
    {
        _QpUACdk7QAagP7xAmWptsUUACEV(80);

        // подобрать для потока порт
        portNumber =
            portResolver._tRsmTvsavOPnY2K5HxoGEetnv7J(
                MideDor.DevCon.Surveon.Models.SurveonPortType.TCP);
        // остальное - как у базового класса

        return base.Start();
    }

    #endregion
}
