using System;
using Gardalor.Analysis;

/// <summary>
/// Flags defocus when the frame's high-frequency energy along sampled rows and columns falls well
/// below that of the background, the scene is mostly background, and most pixels stay close to the
/// background.
/// </summary>
public class TamperingDefocusDetector : TamperingDetectorBase
{
    #region Consts

    const int DifferencePrefixLength = 6;
    const float BlurRatioThreshold = 0.7f;
    const int HorizontalLineCount = 5;
    const int VerticalLineCount = 5;
    const float SigmaDivider = 20;
    const float ActiveLineThreshold = 0.5f;
    const float ForegroundThreshold = 0.5f;
    const float EnergyRatioThreshold = 0.6f;
    const float MinimumScore = -0.6f;
    #endregion

    #region Fields

    /// <summary>
    /// Three-sample history of the background's high-frequency energy; ComputeSlope fills Slope
    /// from it, and IsBelowMinimumScore tests that slope against MinimumScore.
    /// </summary>
    DerivativeState _brightnessTrend;
    DerivativeState _updatedTrend;

    #endregion

    #region Constructors

    public TamperingDefocusDetector()
    {
        _brightnessTrend = new DerivativeState { Latest = 0, Previous = 0, Older = 0, Slope = 0 };
        _updatedTrend = new DerivativeState { Latest = 0, Previous = 0, Older = 0, Slope = 0 };
    }

    #endregion

    #region Classes for using in feature vector

    public struct BandMeasure
    {
        public float Energy;
        public int ActiveBands;
    };

    public struct SpectrumPair
    {
        public BandMeasure Brightness;
        public BandMeasure Background;
    };

    public class DefocusResult : DetectionResult
    {
        public float Score;
        public SpectrumPair Spectrum;
        public float ForegroundRatio;
        public float BlurRatio;
    };

    #endregion

    #region Methods

    /// <param name="grayMap"></param> Массив серого цвета текущего кадра
    /// <param name="backgroundImage"></param> Фоновое изображение
    protected override DetectionResult CreateResult(byte[] grayMap, BackgroundImage backgroundImage)
    {
        bool[] roi = ForegroundMask;
        byte[] backgroundGrayMap = GetBackgroundGrayscale(backgroundImage);
        SpectrumPair fv = CalculateFeatures(grayMap, backgroundGrayMap, roi);
        float bright = TamperingDetectorBase.ComputeForegroundRatio(roi);

        // Histogram of per-pixel absolute difference to the background; its first
        // DifferencePrefixLength bins then give BlurRatio, which must exceed 0.7 to flag.
        int[] gray = TamperingDetectorBase.ComputeHistogram(AbsoluteDifference(grayMap, backgroundGrayMap), "Difference", 51, PixelCount);
        float hfMod = AverageOfPrefix(gray, DifferencePrefixLength, PixelCount);

        var result = new DefocusResult
        {
            Spectrum = fv,
            ForegroundRatio = bright,
            BlurRatio = hfMod
        };
        return result;
    }

    /// <summary>
    /// Анализ вектора признаков
    /// </summary>
    /// <param name="rawResult"></param>
    protected override bool IsTampered(DetectionResult rawResult)
    {
        bool isTampered = false;

        var res = rawResult as DefocusResult;
        if (res != null)
        {
            var features = res.Spectrum;
            var brightness = res.ForegroundRatio;
            var hfmod = res.BlurRatio;

            // ActiveLineThreshold doubles as the limit on foreground ratio: under half the frame
            // may be foreground, and the frame must keep more than half as many lines as the
            // background.
            if (features.Brightness.ActiveBands > (ActiveLineThreshold * features.Background.ActiveBands) && brightness < ActiveLineThreshold && hfmod > BlurRatioThreshold)
            {
                // ActiveBands is above zero here whenever the background count is at least one, so
                // the division is defined; the background count can be zero only if a line count
                // is set to zero.
                float avgBackDif = features.Brightness.Energy / (float)features.Brightness.ActiveBands;
                float avgBack = features.Background.Energy / (float)features.Background.ActiveBands;
                // Example: background average energy 10 means tampering once the frame average
                // drops below 6.
                if (avgBackDif < EnergyRatioThreshold * avgBack)
                    isTampered = true;
            }
        }

        return isTampered;
    }

    /// <summary>
    /// Тип вмешательства по результату проверки
    /// </summary>
    /// <param name="isTampering"></param>
    protected override Tampering.TamperingType ToTamperingType(bool isTampering)
    {
        return isTampering
            ? Tampering.TamperingType.Defocusing
            : Tampering.TamperingType.None;
    }

    /// <summary>
    /// Извлечение признаков: высокочастотная энергия строк и столбцов кадра и фона
    /// </summary>
    /// <param name="nativeGrayFrame"></param> Яркости текущего кадра
    /// <param name="backgroundGrayMap"></param> Яркости фона
    /// <param name="roi"></param> Маска переднего плана
    private SpectrumPair CalculateFeatures(byte[] nativeGrayFrame, byte[] backgroundGrayMap, bool[] roi)
    {
        /// Структура для первых четырех признаков
        BandMeasure horizSum, vertSum, backHorizSum, backVertSum;

        // Columns are probed along HorizontalLineCount and rows along VerticalLineCount; both are
        // 5, so swapping them changes nothing today but would if they differed.
        bool[] activeColumns = DetectActiveColumns(HorizontalLineCount, roi, ActiveLineThreshold);
        bool[] activeRows = DetectActiveRows(VerticalLineCount, roi, ActiveLineThreshold);

        horizSum = CalcHorizontalSum(nativeGrayFrame, HorizontalLineCount, activeColumns, "Brightness", SigmaDivider);
        vertSum = CalcVerticalSum(nativeGrayFrame, VerticalLineCount, activeRows, "Brightness", SigmaDivider);

        // The background is passed the same masks, but the "Background" state makes
        // CalcHorizontalSum and CalcVerticalSum ignore them and use every line, so its ActiveBands
        // is always 10.
        backHorizSum = CalcHorizontalSum(backgroundGrayMap, HorizontalLineCount, activeColumns, "Background", SigmaDivider);
        backVertSum = CalcVerticalSum(backgroundGrayMap, VerticalLineCount, activeRows, "Background", SigmaDivider);


        var result = new SpectrumPair
        {
            Brightness = new BandMeasure
            {
                Energy = horizSum.Energy + vertSum.Energy,
                ActiveBands = horizSum.ActiveBands + vertSum.ActiveBands
            },
            Background = new BandMeasure
            {
                Energy = backHorizSum.Energy + backVertSum.Energy,
                ActiveBands = backHorizSum.ActiveBands + backVertSum.ActiveBands
            }
        };

        return result;
    }

    /// <summary>
    /// Отбирает строки, в которых доля пикселей переднего плана не превышает порог.
    /// </summary>
    /// <param name="lineCount">Количество строк</param>
    /// <param name="roi">Маска переднего плана</param>
    /// <param name="threshold">Допустимая доля пикселей переднего плана</param>
    private bool[] DetectActiveRows(int lineCount, bool[] roi, float threshold)
    {
        bool[] filtered = new bool[lineCount];

        // Lines sit at step, 2*step ... lineCount*step, which keeps the inner samples off the
        // edges; example: height 480 and 5 lines gives step 79 and rows 79 to 395.
        int step = (ImageHeight - 1) / (lineCount + 1);

        for (int y = 0; y < lineCount; ++y)
        {
            int cnt = 0;
            filtered[y] = true;
            for (int x = 0; x < ImageWidth; ++x)
            {
                if (roi[(y + 1) * step * ImageWidth + x])
                    cnt++;
            }
            // A line with more than threshold foreground pixels is dropped, because moving objects
            // would change its sharpness regardless of focus.
            if (cnt > threshold * ImageWidth)
            {
                filtered[y] = false;
            }
        }
        return filtered;
    }

    /// <summary>
    /// Отбирает столбцы, в которых доля пикселей переднего плана не превышает порог.
    /// </summary>
    /// <param name="lineCount">Количество столбцов</param>
    /// <param name="roi">Маска переднего плана</param>
    /// <param name="threshold">Допустимая доля пикселей переднего плана</param>
    private bool[] DetectActiveColumns(int lineCount, bool[] roi, float threshold)
    {
        bool[] filtered = new bool[lineCount];

        int step = (ImageWidth - 1) / (lineCount + 1);

        for (int x = 0; x < lineCount; ++x)
        {
            int cnt = 0;
            filtered[x] = true;
            for (int y = 0; y < ImageHeight; ++y)
            {
                if (roi[y * ImageWidth + (x + 1) * step])
                    cnt++;
            }
            if (cnt > threshold * ImageHeight)
            {
                filtered[x] = false;
            }
        }
        return filtered;
    }

    /// <summary>
    /// Вычисляет энергетический спектр сигнала для первой половины частот,
    /// нормированный на квадрат длины сигнала
    /// </summary>
    /// <param name="yValues"></param>
    /// <param name="n"></param>
    private float[] GaussBlurFFT(float[] yValues, int n)
    {
        int halfN = n / 2;

        float[] re = new float[halfN];
        float[] im = new float[halfN];
        float[] modifiedfftData = new float[halfN];

        // Дискретное преобразование Фурье.
        for (int k = 0; k < halfN; k++)
        {
            re[k] = 0;
            im[k] = 0;
            int s = 0;
            for (int i = 0; i < n; i++)
            {
                // Plain O(n squared) DFT over bins 0 to n/2-1; for a 640-pixel row that is 320 by
                // 640 products per line.
                float phi = -(2f * (float)Math.PI * (i * k) / n);
                re[k] += yValues[i] * (float)Math.Cos(phi);
                im[k] += yValues[i] * (float)Math.Sin(phi);
                s++;
            }
            // s always ends equal to n, so power is divided by n squared and stays comparable
            // between images of different sizes.
            modifiedfftData[k] = ((float)Math.Pow(re[k], 2) + (float)Math.Pow(im[k], 2)) / (float)Math.Pow(s, 2);
        }

        return modifiedfftData;
    }

    /// <summary>
    /// Суммирует спектр с весами высокочастотного фильтра (единица минус гауссиана)
    /// </summary>
    /// <param name="gaussianBlurred"></param>
    /// <param name="size"></param>
    /// <param name="divider"></param> Делитель для сигмы фильтра Гаусса
    private float HfInt(float[] gaussianBlurred, int size, float divider)
    {
        float sum = 0f;

        //вычисление коэффициента для гауссовского фильтра
        float sigma = size / divider;
        // Gaussian sigma is size/divider; example: 320 bins and divider 20 gives sigma 16, so bins
        // near 0 weigh nearly 0 and high bins nearly 1.
        float coef = (float)(0.5 / (float)Math.Pow(sigma, 2));

        for (int i = 0; i < size; ++i)
        {
            // Bin 0 (the mean brightness) gets weight 0, so uniform lighting changes do not add
            // energy.
            sum += gaussianBlurred[i] * (1f - (float)Math.Exp(-coef * (float)Math.Pow(i, 2)));
        }
        return sum;
    }

    /// <summary>
    /// Вычисляет высокочастотную энергию по выбранным столбцам
    /// </summary>
    /// <param name="yValues"></param> Яркости всего кадра
    /// <param name="xVariance"></param> Количество столбцов
    /// <param name="roi"></param> Признаки использования столбцов
    /// <param name="frameState"></param> Для "Background" используются все столбцы
    /// <param name="stateThreshold"></param>
    private BandMeasure CalcHorizontalSum(byte[] yValues, int xVariance, bool[] roi, string frameState, float stateThreshold)
    {
        BandMeasure od;

        // Origin data
        float[] srcDat = new float[ImageHeight];
        int count = 0;
        float sum = 0f;
        // Заполняем исходными данными из кадра
        int nDev = (ImageWidth - 1) / (xVariance + 1);
        // Columns have ImageHeight samples, so half of that is the number of spectrum bins
        // GaussBlurFFT returns.
        int halfWidth = ImageHeight / 2;
        for (int x = 0; x < xVariance; ++x)
        {
            // roi here is the per-line selection from DetectActiveColumns, not the pixel mask; the
            // "Background" state never skips a line.
            if (!roi[x] && frameState != "Background") continue;

            // Заполняем srcDat из кадра
            for (int y = 0; y < ImageHeight; ++y)
            {
                srcDat[y] = yValues[y * ImageWidth + (x + 1) * nDev];

            }
            var gaussianBlurred = GaussBlurFFT(srcDat, ImageHeight);
            var intVal = HfInt(gaussianBlurred, halfWidth, stateThreshold);
            sum += intVal;
            count++;

        }
        od.Energy = sum;
        od.ActiveBands = count;
        
        return od;
    }

    /// <summary>
    /// Вычисляет высокочастотную энергию по выбранным строкам
    /// </summary>
    /// <param name="yValues"></param> Яркости всего кадра
    /// <param name="xVariance"></param> Количество строк
    /// <param name="roi"></param> Признаки использования строк
    /// <param name="frameState"></param> Для "Background" используются все строки
    /// <param name="stateThreshold"></param>
    private BandMeasure CalcVerticalSum(byte[] yValues, int xVariance, bool[] roi, string frameState, float stateThreshold)
    {
        BandMeasure od;

        // Origin data
        float[] srcDat = new float[ImageWidth];
        int count = 0;
        float sum = 0f;
        // Заполняем исходными данными из кадра
        int nDev = (ImageHeight - 1) / (xVariance + 1);
        int halfWidth = ImageWidth / 2;
        for (int y = 0; y < xVariance; ++y)
        {
            if (!roi[y] && frameState != "Background") continue;

            // Заполняем srcDat из кадра
            for (int x = 0; x < ImageWidth; ++x)
            {
                srcDat[x] = yValues[(y + 1) * nDev * ImageWidth + x];

            }
            var gaussianBlurred = GaussBlurFFT(srcDat, ImageWidth);
            var intVal = HfInt(gaussianBlurred, halfWidth, stateThreshold);
            sum += intVal;
            count++;

        }
        od.Energy = sum;
        od.ActiveBands = count;

        return od;
    }

    #endregion

    #region Additional functions for early detection

    /// <summary>
    /// Проверяет, что тренд высокочастотной энергии фона ниже минимального порога.
    /// </summary>
    /// <param name="r"></param>
    protected bool IsBelowMinimumScore(DetectionResult r)
    {
        return (r as DefocusResult).Score < MinimumScore;
    }
    #endregion

    #region Background diagnostic

    /// <summary>
    /// Анализ фоновых состояний сцены для долговременного тренда
    /// </summary>
    /// <param name="grayBackMap"></param> Целиком яркости фона
    /// <param name="roi"></param>
    /// <param name="backImage"></param>
    protected DetectionResult UpdateBackgroundTrend(byte[] grayBackMap, float[] roi, BackgroundImage backImage)
    {
        // Определяем области для расчета яркости бекграунда.
        bool[] columns = new bool[HorizontalLineCount];
        // Fills all lines.
        for (int i = 0; i < HorizontalLineCount; ++i)
            columns[i] = true;

        bool[] rows = new bool[VerticalLineCount];
        for (int i = 0; i < VerticalLineCount; ++i)
            rows[i] = true;

        // Brightness для горизонтали
        var hor = CalcHorizontalSum(grayBackMap, HorizontalLineCount, columns, "Brightness", SigmaDivider);
        // Brightness для вертикали
        var vert = CalcVerticalSum(grayBackMap, VerticalLineCount, rows, "Brightness", SigmaDivider);

        // Обновляем структуры истории
        _brightnessTrend.Latest = (hor.Energy + vert.Energy) / (hor.ActiveBands + vert.ActiveBands);
        // The slope is computed on a copy of the history, which then replaces it, so Slope and the
        // shifted samples update together.
        _updatedTrend = ComputeSlope(_brightnessTrend);
        _brightnessTrend = _updatedTrend;

        var result = new DefocusResult
        {
            Score = _brightnessTrend.Slope
        };
        return result;
    }

    #endregion
}
