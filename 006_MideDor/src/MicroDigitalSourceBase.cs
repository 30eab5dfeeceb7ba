using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using System.Text.RegularExpressions;
using Basic.Data;
using MideDor.DevCon.MicroDigital.Detection;
using MideDor.DevCon.MicroDigital.IO;
using MideDor.DevCon.MicroDigital.Video;

/// <summary>
/// Базовый класс чтения потока с разбором заголовков кадров
/// </summary>
public abstract class MicroDigitalSourceBase : HttpMediaStreamProviderBase
{
    /// <summary>
    /// Тип видеокадров потока
    /// </summary>
    protected JesType videoType;

    /// <summary>
    /// Детекция
    /// </summary>
    private MicroDigital_DetectionHelper _DetectionHelper;

    /// <summary>
    /// Тревожные входы
    /// </summary>
    private MicroDigital_IOHelper _ioHelper;

    /// <summary>
    /// Обработчик видеоданных
    /// </summary>
    protected Action<byte[], int, int> frameHandler;

    private readonly FrameHeader6 _jesAssembler = new FrameHeader6();

    /// <summary>
    /// Аудиокодек
    /// </summary>
    private readonly AudioCodec _audioCodec = new G711UCodec();

    private readonly CgiWebClient _httpRequestProcessor = new CgiWebClient(false);

    #region Конструктор - MicroDigitalSourceBase(...)

    // *** Конструктор ***

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    protected MicroDigitalSourceBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }


    #endregion

    /// <summary>
    /// Обработчик данных на дополнительных каналах
    /// </summary>
    /// <param name="data"></param>
    /// <param name="channel"></param>
    /// <param name="dataInfo"></param>
    protected override void ProcessChunk(ByteDataChunk data, String channel, Dictionary<string, string> dataInfo)
    {
        // Заголовок кадра занимает не менее 50 байт
        if (data.Buffer == null || data.BeginOffset < 0 || data.Length < 50 ||
            data.BeginOffset > data.Buffer.Length - data.Length)
        {
            return;
        }

        _jesAssembler.ParseHeader(data.Buffer, data.BeginOffset);

        // Кадр с размером заголовка за пределами полученных данных пропускается
        if (_jesAssembler.HeaderSize < 0 || _jesAssembler.HeaderSize > data.Length)
        {
            return;
        }

        // Обработка если есть поддержка детектора или дополнительных данных
        if (conParams.IsCamMDEnabled)
        {
            _DetectionHelper.ProcessDetectionData(_jesAssembler.Detection);
        }

        if (conParams.IsIOProcessingOn)
        {
            _ioHelper.ProcessAlarmInData(_jesAssembler.Channel);
        }

        if (_jesAssembler.FrameType == videoType)
        {

            frameHandler(data.Buffer,
                                       data.BeginOffset + _jesAssembler.HeaderSize,
                                       data.Length - _jesAssembler.HeaderSize);
        }
        else if (_jesAssembler.FrameType == JesType.G711)
        {
            if (conParams.IsSoundOn)
            {
                soundSource.PushPayload(data.Buffer,
                                      data.BeginOffset + _jesAssembler.HeaderSize,
                                      data.Length - _jesAssembler.HeaderSize, _audioCodec);
            }
        }
        else
        {
            throw new NotSupportedException("Этот тип кадра не может быть обработан. Идентификатор пакета: " + _jesAssembler.FrameType);
        }

    }

    #region OnStart()

    /// <summary>
    /// 
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        SetServerAndPort(80);

        if (conParams.IsCamMDEnabled)
        {
            _DetectionHelper = new MicroDigital_DetectionHelper(ConParams, OnMotionDetected, OnNoMotionDetected);
            _DetectionHelper.Initialize();
        }

        if (conParams.IsIOProcessingOn)
        {
            _ioHelper = new MicroDigital_IOHelper(OnInputSignalLevelChanged, 1);
        }

        return base.OpenStream(cancellationToken);
    }

    #endregion

    #region OnStop()

    protected override void ClearSources()
    {
        _DetectionHelper?.FreeResources();

        base.ClearSources();
    }

    #endregion


    /// <summary>
    /// Определение базового пути
    /// </summary>
    protected override string GetMediaPath()
    {
        string responseString;
        bool isRecorder = false;
        bool isVideoServer = false;

        int appKey = RandomSource.NextRandom(100000, 100000000);

        // Система позиционирует каналы от 1 до 16 включительно (для
        // соблюдения общей нумерации каналов в системе). Нам приходится
        // сдвигать это на единицу вниз, когда мы определяем порядковый
        // номер канала на устройстве, т.к. на нем эти номера идут от 0.

        int ServerId = 0;
        int PortId = 0;

        switch (subParams.StreamType)
        {
            case Gardalor.StreamTypes.Main:
                PortId = 0;
                break;

            case Gardalor.StreamTypes.Extra:
                PortId = 1;
                break;

            default:
                break;
        }


        // а здесь нумерация каналов ведется с нуля
        int cameraNumber = conParams.ChannelNum;
        if (cameraNumber > 0) --cameraNumber;

        // определяем тип видео-устройства - видеорегистратор или видеосервер
        try
        {
            CgiRequest2 httpConnData = new CgiRequest2(ConParams, "/admin/sysinfo.asp");
            WebRequest webRequest = WebRequestFactory.CreateWebRequest(httpConnData);
            responseString = _httpRequestProcessor.DownloadString(webRequest, null, null, null);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Не удалось получить страницу /admin/sysinfo.asp");

            // На некоторых моделей страница sysinfo не открывается
            CgiRequest2 httpConnData = new CgiRequest2(ConParams, "/index_multi.asp");
            WebRequest webRequest = WebRequestFactory.CreateWebRequest(httpConnData);
            responseString = _httpRequestProcessor.DownloadString(webRequest, null, null, null);
        }

        // определяем модель устройства на основе полученных данных
        if (!string.IsNullOrEmpty(responseString))
        {
            Match modelMatch = Regex.Match(responseString, "SYS_MODEL\\s*=\\s*\"\\s*(?<modelName>MDR\\s*-\\s*i\\d{4})\\s*\"");
            isRecorder = !string.IsNullOrEmpty(modelMatch.Groups["modelName"].Value);

            if (!isRecorder)
            {
                modelMatch = Regex.Match(responseString, "SYS_MODEL\\s*=\\s*\"\\s*(?<modelName>MDR\\s*-\\s*i\\w{2}\\d{2})\\s*\"");
                isVideoServer = !string.IsNullOrEmpty(modelMatch.Groups["modelName"].Value);
            }
        }

        if (isRecorder)
        {
            ServerId = cameraNumber;
            Logger.Log("Устройство определено как видеорегистратор MDR-i00xx");
        }

        if (isVideoServer)
        {
            ServerId = 0;
            PortId = cameraNumber;
            Logger.Log("Устройство определено как видеосервер MDR-ivs0x");
        }

        return "/cgi-bin/fwstream.cgi?ServerId=" + ServerId + "&PortId=" + PortId +
               "&PauseTime=0&AppKey=" + appKey +
               "&HeaderMode=0&BoundaryType=1&MuteFlag=0&FwCgiVer=0x0001";
    }

}
