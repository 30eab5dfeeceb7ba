using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Сетевой транспортный уровень, считывающий звук с AXIS устройства подачи звука.
/// </summary>
public class AxisAudioReceiver : AxisAudioStreamBase
{
    /// <summary>
    /// Конструктор класса.
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public AxisAudioReceiver(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {}    

    /// <summary>
    /// Устанавливает параметры соединения для считывания звука.
    /// </summary>
    /// <returns></returns>
    protected override bool InitParams()
    {
        //В AXIS запрос на аудиопоток отличается от запроса на видеопоток, поэтому позволительно в данной точке переопределить значения.
        base.SetPort(80);
        // Audio always uses port 80 and the multipart receive CGI, whatever port the video stream
        // uses.
        RequestString = "/axis-cgi/audio/receive.cgi?httptype=multipart";
        // URI is built after the port is set, so it shows port 80.
        URI = string.Format("http://{0}:{1}{2}", Ip, Port, RequestString);
        return base.InitParams();
    }
}
