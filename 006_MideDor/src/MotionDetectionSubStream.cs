using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Basic.Device.CameraService;
using MideDor.DevCon.CNB.Detection;
using System.ServiceModel;
using System.Windows;
using System.Net.Sockets;

/// <summary>
/// Класс для работы с детекцией камер Hanwha v1.03
/// </summary>
public class MotionDetectionSubStream : LegacyHttpCameraStream
{
    /// <summary>
    /// Зоны детекции на камере. Ключ - номер зоны 0 .. 3
    /// </summary>
    private Dictionary<string, DetectionArea2> detectionAreas;

    /// <summary>
    /// Произошло ли событие детекции
    /// </summary>
    private bool motionDetected;

    /// <summary>
    /// true если возможна детекция по зонам, false - если возможна только детекция всей картинки. Исходное значение - false.
    /// </summary>
    private bool areaDetectionSupported;

    /// <summary>
    /// Было ли отправлено событие детекции по зонам
    /// </summary>
    private bool areaDetectionReported;

    /// <summary>
    /// Словарь с зонами детекции о их состоянии вкл/выкл. Ключ - идентификатор зоны детекции. Значение - вкл/выкл.
    /// </summary>
    private Dictionary<string, bool> areaStates;

    /// <summary>
    /// Управление работой потоков модуля
    /// </summary>
    private WorkerThread keepAliveWorker;

    /// <summary>
    /// Количество зыон детекции
    /// </summary>
    private int areaCount;

    /// <summary>
    /// Если false, то отключить keepalive
    /// </summary>
    private volatile bool keepAliveEnabled;

    /// <summary>
    /// Перевод координат из Eye7 в правильные для Hanwha
    /// </summary>
    /// <param name="v">Исходный параметр</param>
    /// <returns></returns>
    static public double ParseNormalizedX(string v)
    {
        double v2 = double.Parse(v);
        return v2 / 12000d;
    }

    /// <summary>
    /// Перевод координат из Eye7 в правильные для Hanwha
    /// </summary>
    /// <param name="v">Исходный параметр</param>
    /// <returns></returns>
    static public double ParseNormalizedY(string v)
    {
        double v2 = double.Parse(v);
        return v2 / 9000d;
    }

    public MotionDetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {

    }

    protected override bool OpenStream(CancellationToken token)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        auxiliaryText = "/cnb-cgi/event.cgi";
        auxiliaryLabel = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

        detectionAreas = new Dictionary<string, DetectionArea2>();
        motionDetected = false;
        areaStates = new Dictionary<string, bool>();
        areaDetectionSupported = false;
        areaDetectionReported = false;
        keepAliveEnabled = true;

        timeoutMs = 16000;

        if (string.IsNullOrEmpty(ValidateConfiguration()))
        {
            return false;
        }

        return base.OpenStream(token);
    }

    protected override void ClearSources()
    {
        lock(detectionAreas)
        {
            lock(areaStates)
            {
                keepAliveWorker.Stop();
                keepAliveEnabled = false;
                detectionAreas.Clear();
                areaStates.Clear();
            }
        }

        base.ClearSources();
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        byte[] boundary = System.Text.Encoding.UTF8.GetBytes("--myboundary");
        BoundaryFrameReader reader =
            new BoundaryFrameReader(
                stream,
                boundary,
                boundary,
                MideDor.DevCon.Sanyo.Basic.Parser.IncomingBorder.NoBorders
                );

        keepAliveWorker = WorkerThread.Start(new ListenHandler(KeepAliveLoop));

        while (!token.IsCancellationRequested)
        {
            try
            {
                byte[] buffer = reader.ReadFrame();
                if (buffer == null || buffer.Length == 0)
                {
                    throw new SubStreamException("Detection_SubStream. Парсер возвратил пустой массив.");
                }

                string eventString = System.Text.Encoding.UTF8.GetString(buffer);
                if (eventString.Contains("motion"))
                {
                    ProcessMotionEvent(eventString);
                }
                else if (eventString.Contains("sensor"))
                {
                    ProcessSensorEvent(eventString);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Ошибка чтения потока событий. " + ex.Message);
                throw;
            }
        }
    }

    private void KeepAliveLoop(ThreadContext context)
    {
        try
        {
            CancellationToken task = context.Token;

            while (!task.IsCancellationRequested && keepAliveEnabled)
            {
                // Считываем состояние зон
                ReadDetectionAreas(null);
                ThreadHelper.Wait(60000);
            }
        }
        catch (Exception e)
        {
            Logger.LogError2(e, "Error while sending keepalive");
        }

    }

    protected string ValidateConfiguration()
    {
        string res = string.Empty;

        ReadDetectionAreas(null);

        if (detectionAreas.Count != 0)
        {
            areaDetectionSupported = true;
        }
        else
        {
            areaDetectionSupported = false;
        }

        // Признак того, что детекция на оборудовании инициализирована (команда отправлена успешно или оборудование уже ранее было инициализировано нами)
        res = "OK";

        // Отправляем команду на вкл. зон детекции, если ранее нам ничего не удавалось получить
        if (!areaDetectionSupported)
        {
            res = EnableDetectionAreas();

            // ПРИВЯЗЫВАЕМСЯ ТОЛЬКО К ПЕРВОЙ ЗОНЕ
            detectionAreas.Add("0", 
                        new DetectionArea2(
                            DetectionAreaType.Mask, 
                            ParseNormalizedX(DetectionArea2.MinX.ToString()),
                            ParseNormalizedX(DetectionArea2.MaxY.ToString()),                            
                            ParseNormalizedY(DetectionArea2.MinY.ToString()),
                            ParseNormalizedY(DetectionArea2.MaxX.ToString())
                        )
                 );
        }

        return res;
    }

    protected string GetWarning()
    {
        return null;
    }   

    private void ReadDetectionAreas(object state)
    {
        try
        {
            Dictionary<string, string> parameters = CameraHttpClient3.GetKeyValues(credentials,
              string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/Param.cgi?action=list&group=motion"));

             Int32.TryParse(parameters["motion.count"], out areaCount);

            if (areaCount == 0)
            {
                throw new ApplicationException("Количество зон детекции у камеры равно 0");
            }
            else
            {
                lock(detectionAreas)
                {
                    lock(areaStates)
                    {
                        detectionAreas.Clear();
                        areaStates.Clear();
                        for (int i = 0; i < areaCount; i++)
                        {
                            detectionAreas.Add(
                                i.ToString(),
                                new DetectionArea2(DetectionAreaType.Det, ParseNormalizedX(parameters["motion.tx_" + i.ToString()]),
                                ParseNormalizedX(parameters["motion.bx_" + i.ToString()]),
                                ParseNormalizedY(parameters["motion.ty_" + i.ToString()]),
                                ParseNormalizedY(parameters["motion.by_" + i.ToString()]))
                            );

                            areaStates.Add(i.ToString(), false);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, string.Format("http://{0}{1}",
                this.conParams.Address, "/cgi-bin/Param.cgi?action=list&group=motion"));
            // Не смогли считать зоны детекции. Работа детекции по зонам невозможна.
        }
    }

    /// <summary>
    /// Метод для включения зон детекции
    /// </summary>
    private string EnableDetectionAreas()
    {
        try
        {
          string[] response = CameraHttpClient3.GetLines(credentials,
               string.Format("http://{0}:{1}{2}", ipAddress, port, "/cgi-bin/Param.cgi?action=add&group=motion&area=default/0/0/12000/9000/7"));

            return "OK";
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
        }

        return String.Empty;
    }

    /// <summary>
    /// Метод для обработки событий детекции
    /// </summary>
    /// <param name="eventStr"></param>
    private void ProcessMotionEvent(string eventStr)
    {
        string eventType = string.Empty;

        string on = FieldParser.GetFieldValue(eventStr, "&on", new char[1] { '=' }, new char[1] { '\r' });
        if (on.Equals("1"))
        {
            motionDetected = true;
        }
        else
        {
            motionDetected = false;
        }
            
        eventType = FieldParser.GetFieldValue(eventStr, "area", new char[1] { '=' }, new char[1] { '&' });


        // Событие началось
        if (motionDetected)
        {
            lock (areaStates)
            {
                if (areaStates.ContainsKey(eventType) && areaStates[eventType] == true)
                { 
                    areaDetectionReported = true;

                    Rect[] ras = new Rect[1];

                    // Нашли зону детекции
                    lock (detectionAreas)
                    {
                        if (detectionAreas.ContainsKey(eventType))
                        {
                            // Сохраним координаты зоны детекции
                            ras[0] = new Rect((double)detectionAreas[eventType].Left,
                                (double)detectionAreas[eventType].Top,
                                (double)detectionAreas[eventType].Width,
                                (double)detectionAreas[eventType].Height);
                        }
                    }


                    OnMotionDetected(ras);
                }
                else
                {
                    // Зафиксировали, что зона активирована.
                    areaStates[eventType] = true;
                    // Отправим событие. Сохраняем метку времени получения события от камеры и устанавливаем ее как метку времени источника видеопотока
                    RaiseMotionEvent();
                }
            }
        }
        else
        // Событие закончилось
        {
            lock(areaStates)
            {
                areaStates[eventType] = false;
            }

            if(areaDetectionReported)
            {
                areaDetectionReported = false;
                // Отправим событие. Сохраняем метку времени получения события от камеры и устанавливаем ее как метку времени источника видеопотока
                RaiseMotionEvent();
            }
        }

    }

    /// <summary>
    /// The zone's motion state as the last event left it (motionDetected): the start of motion on a zone, its end
    /// after the zone's area was reported.
    /// </summary>
    void RaiseMotionEvent()
    {
        if (motionDetected)
            OnMotionDetected(new Rect[0]);
        else
            OnNoMotionDetected();
    }

    void ProcessSensorEvent(string eventStr)
    {
        try
        {
            string on = FieldParser.GetFieldValue(eventStr, "&on", new char[1] { '=' }, new char[1] { '\r' });
            if (on.Equals("1"))
            {
                int sensorId;
                Int32.TryParse(FieldParser.GetFieldValue(eventStr, "sensor", new char[1] { '=' }, new char[1] { '&' }), out sensorId);
                OnInputSignalLevelChanged(sensorId, 1);
                ThreadHelper.Wait(3000);
                OnInputSignalLevelChanged(sensorId, 0);
            }
        }
        catch(Exception)
        {
            Logger.Log("Ошибка при получении значения на входе камеры. ");
        }
    }
}
