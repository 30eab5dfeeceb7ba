using System;
using System.IO;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.Anti_Camouflage_DLL;
using Gardalor.Analysis.ImageProcessing;
using Gardalor.Analysis.TrackerNS;
using Gardalor.ImageProcessing;

/// <summary>
/// Класс для отслеживания опорных точек объектов. Класс объединяет в себе алгоритм получения оптического потока и
/// алгоритм сопровождения объектов по точкам. 
/// </summary>
internal class FrameProcessor
{
    /// <summary>
    /// Событие на подсчет кадра
    /// </summary>
    public event CountChangedHandler CountChanged;

    /// <summary>
    /// Предыдущий обработанный кадр
    /// </summary>
    private ImageData _previousFrame;

    /// <summary>
    /// Параметры сетки анализа
    /// </summary>
    private readonly GridParameters _gridParameters;

    /// <summary>
    /// Метод подсчета
    /// </summary>
    private _C3Kst0RPP7kHjXmssNgrqfPsenC _counter;

    /// <summary>
    /// Алгоритм вычисления оптического потока
    /// </summary>
    private readonly _j21Q8a8ZcOqabAjrW4Cd6p3Iwat _flowEstimator;

    /// <summary>
    /// Алгоритм вычисления оптического потока с диффренциацией точек пикселей в зависимости от скорости движения
    /// </summary>
    private MotionHeatmap _heatmap;

    /// <summary>
    /// Настройка чувствительности пересчета
    /// </summary>
    private readonly double _threshold = 20d;

    /// <summary>
    /// Метод подсчета
    /// </summary>
    private readonly PeopleCountingMethod _pcMethod;

    /// <summary>
    /// Масштаб выходного размера объекта
    /// </summary>
    private readonly double _outSizeScale;

    /// <summary>
    /// Слой для отслеживания опорных точек
    /// </summary>
    private FlowTrackerSettings _tracker;

    /// <summary>
    /// Признак того, что был изменен уровень чувствительности вычисления
    /// </summary>
    private bool _trackerChanged;

    /// <summary>
    /// Счетчик обработанных кадров, по умолчанию 0
    /// </summary>
    private int _frameCount = 0;

    /// <summary>
    /// Слой для отслеживания опорных точек
    /// </summary>
    public FlowTrackerSettings Tracker
    {
        get { return _tracker; }
        set
        {
            // Setting a tracker that differs from the current one requests a rebuild of the
            // counter. Setting null does not.
            if (value != null)
                if (!value._c93G6KING37Up2DDnJmeGoGcVcb(_tracker))
                    _trackerChanged = true;
            _tracker = value;
        }
    }

    public void AddCountHandler(CountChangedHandler a)
    {
        CountChanged += a;
    }

    /// <summary>
    /// Конструктор вычислительного алгоритма подсчета
    /// </summary>
    public FrameProcessor(AlertSettings alertSettings)
    {
        var ofs = alertSettings.OFSensitivity;
        var isFirstDirectionEnter = alertSettings.IsFirstDirectionEnter_PeopleCounting;
        var width0 = alertSettings.ObjWidth_PC;
        var height0 = alertSettings.ObjHeight_PC;

        _outSizeScale = alertSettings.OutSizeScale;
        _pcMethod = alertSettings.PCMethod;

        var size = new Size
        {
            Height = height0,
            Width = width0
        };
        var beginPoint = alertSettings.Points[0];
        var endPoint = alertSettings.Points[1];
        var fullFrameOpticalFlow = alertSettings.FullFrameOpticalFlow;

        // Values from the threshold and out-size-scale files override the settings, but only when
        // the application path is available.
        if (_xAcinyWdTKIeb8O5SziBIKUcvAs._516QVrTb7Ld3DihkMY9ClqyqcZK != null)
        {
            // необходимо для смены настроек на ходу
            var pcThreshold = Path.Combine(_xAcinyWdTKIeb8O5SziBIKUcvAs._516QVrTb7Ld3DihkMY9ClqyqcZK.AppPath, "PcThreshold");

            ReadSetting(pcThreshold, ref _threshold);

            pcThreshold = Path.Combine(_xAcinyWdTKIeb8O5SziBIKUcvAs._516QVrTb7Ld3DihkMY9ClqyqcZK.AppPath, "PcOutSizeScale");

            ReadSetting(pcThreshold, ref _outSizeScale);
        }

        if (_pcMethod == PeopleCountingMethod.GardalorPeopleCounting)
        {
            // The line grid is fixed at 320x240 for the flow analysis.
            _gridParameters = new LineGridParameters(beginPoint, endPoint, size,
                isFirstDirectionEnter, 100, 320, 240, _threshold);
            _flowEstimator =
                new LineFlowEstimator((LineGridParameters)_gridParameters);
            _counter =
                new FlowFieldAnalyzer((LineGridParameters)_gridParameters, _outSizeScale);
        }
        else
        {
            // The deep method uses a 160x128 grid, which is 1280x1024 divided by 8. Its counter is
            // created lazily on the first frame processed after a tracker change.
            _gridParameters = new SimpleGridParameters(1280 / 8, 1024 / 8);
            _flowEstimator =
                new BrickFlowEstimator((SimpleGridParameters)_gridParameters);
        }

        // This goes through the property setter, so _trackerChanged is raised on construction and
        // the deep counter is built on the first real frame.
        Tracker = new FlowTrackerSettings(beginPoint, endPoint, size,
            isFirstDirectionEnter, fullFrameOpticalFlow, ofs);
    }

    /// <summary>
    /// Инициализация значения чувствительности из настроек
    /// </summary>
    /// <param name="a">Путь к файлу</param>
    /// <param name="b">Переменная сохранения чувствительности</param>
    private static void ReadSetting(string a, ref double b)
    {
        if (File.Exists(a))
        {
            try
            {
                using (TextReader tr = new StreamReader(a))
                {
                    string line = tr.ReadLine();

                    // A missing file, empty line or unparsable value leaves the default unchanged,
                    // because parse exceptions are swallowed. Parsing uses the current culture's
                    // number format.
                    if (line != "")
                    {
                        b = double.Parse(line);
                    }
                }
            }
            catch (SystemException)
            {
            }
        }
    }

    internal GridCell ProcessFrame(ImageData a, BackgroundImage b,
        DateTime c)
    {
        GridCell stampResult = new GridCell();

        var img0 = ImageProcessingUtilities._hK4SeZbN5Xf9SFAUl3spif8SupE(a,
            _gridParameters.GridWidth,
            _gridParameters.GridHeight);
        // The first frame has no predecessor to compare against, so it is only stored and returns
        // an empty result.
        if (_previousFrame == null)
        {
            _previousFrame = img0;
            return stampResult;
        }

        // Вычисляем оптический поток
        double[] of = _flowEstimator.Track(_tracker,
            img0, _previousFrame, b);

        int counter;
        if (_pcMethod == PeopleCountingMethod.GardalorPeopleCountingDeep)
        {
            if (_trackerChanged)
            {
                _heatmap =
                    new MotionHeatmap(_tracker.SampleCount);
                // The current subscribers are copied onto the new counter. Handlers added later
                // are not attached to it.
                var temp = CountChanged;
                _counter = new ScaledLineCounter((SimpleGridParameters)_gridParameters,
                    _tracker.SampleCount, _outSizeScale,
                    _heatmap);
                _counter.Subscribe(temp);
                _trackerChanged = false;
            }

            // In deep mode the count comes from the heatmap, while the counter is used only to
            // locate the cell.
            counter = _heatmap.AddSample(of, c, img0);
        }
        else
        {
            counter = _counter.ProcessFrame(of, c, img0);
        }

        _counter.SetFrameSize(img0.Size.Width, img0.Size.Height);

        stampResult = _counter.LocateCell(_tracker, counter);
        _previousFrame = img0;

        _frameCount++;

        return stampResult;
    }
}
