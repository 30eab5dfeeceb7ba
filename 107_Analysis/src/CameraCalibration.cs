using Gardalor.Analysis;
using Macroscop.Common;
using analysesdk = Gardalor.Analysis.SDK;

/// <summary>
/// Описывает настройки анализа.
/// </summary>
public class CameraCalibration
{
    #region Параметры алгоритма

    /// <summary>
    /// минимальная скорость объекта
    /// </summary>
    public float MinScaleX;
    /// <summary>
    /// максимальная скорость объекта
    /// </summary>
    public float MaxScaleX;
    /// <summary>
    /// минимальный размер объекта
    /// </summary>
    public float StepSizeY;
    /// <summary>
    /// максимальный размер объекта
    /// </summary>
    public float MaxScaleY;
    /// <summary>
    /// мелкие площадки
    /// </summary>
    public bool IsEnabled;
    /// <summary>
    /// путь к папке с ресурсными файлами
    /// </summary>
    public ImageMask Setup;
    /// <summary>
    /// положение камеры
    /// </summary>
    public CamerasPositions CameraPosition;
    /// <summary>
    /// положение эвм слежения
    /// </summary>
    public bool IsReady;
    /// <summary>
    /// площадь в преобразованных координатах
    /// </summary>
    public double Offset;
    #endregion

    #region Константы и иммутабельные данные

    /// <summary>
    /// имя подпапки с файлами для обработки данной камеры и дня
    /// </summary>
    public const string ConfigKey = "cc";
    /// <summary>
    /// имя файла калибровки камеры
    /// </summary>
    public const string ConfigFileName = "cl.xml";


    /// <summary>
    /// долгоживущий необученный фон
    /// </summary>
    public IFrameSource Store = new DetectorFactory();

    /// <summary>
    /// выходное видео
    /// </summary>
    public IChannelResolver Loader = new CameraLoader();

    #endregion

    public CameraCalibration()
    {
        // By default both scales run from 0.01 to 1, with a step of 0.01 along Y. The camera is
        // placed at the side, ready, disabled, with zero offset.
        MinScaleX = .01f;
        MaxScaleX = 1;
        StepSizeY = .01f;
        MaxScaleY = 1;
        IsEnabled = false;
        // With no mask by default, code reading Setup must handle null.
        Setup = null;
        CameraPosition = CamerasPositions.Side;
        IsReady = true;
        Offset = 0;
    }

    /// <summary>
    /// Копирующий конструктор
    /// </summary>
    /// <param name="a">объект который копируем</param>
    public CameraCalibration(CalibrationSnapshot a)
    {
        // Only these settings come from the snapshot. Store and Loader are not taken from it; they
        // get new instances from their field initializers, as in the default constructor.
        StepSizeY = a.StepSizeY;
        MaxScaleY = a.MaxScaleY;
        MinScaleX = a.MinScaleX;
        MaxScaleX = a.MaxScaleX;
        //менять входные пути не планируем
        IsEnabled = a.IsEnabled;
        Setup = a.Setup;
        CameraPosition = a.CameraPosition;
        // IsReady is always set to true here, whatever the snapshot holds, so a calibration built
        // from a snapshot always starts ready.
        IsReady = true;
        Offset = a.Offset;
    }
}
