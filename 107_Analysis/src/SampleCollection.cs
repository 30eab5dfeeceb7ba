using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Linq;
using Gardalor;
using Gardalor.Analysis;

/// <summary>
/// Holds training images with their labels (1 positive, -1 negative, 0 unlabeled) and weights; the
/// weight methods only touch samples that have a Signature and IsTrain set.
/// </summary>
public class SampleCollection : IEnumerable<TrainImage>
{
    /// <summary>
    /// Множество обучающих объектов данного класса.
    /// </summary>
    private readonly List<TrainImage> _samples = new List<TrainImage>();

    /// <summary>
    /// Применение генерации обучающей выборки из элементов указанной папки.
    /// </summary>
    private int LoadFolder(string folderPath, int targetClass, bool scanOnlyValidElements, bool scanOnlyErrorElements, ref TrainingSettings config)
    {
        if (!Directory.Exists(folderPath))   // ошибка доступа
        {
            // -1 means the folder is missing, which callers must tell apart from 0, an existing
            // folder with no loadable images.
            return -1;
        }
        bool windowSizeKnown = false;                       // определена ширина окна?
        string[] files = Directory.GetFiles(folderPath);                  // получить список файлов
        int addedCount = 0;                                               // счётчик добавленных элементов
        string packedFolder = Path.Combine(folderPath, "sil");
        foreach (string fileName in files)                                                  // перебрать файлы
        {
            // The match is a case-insensitive substring test anywhere in the path, so a name
            // merely containing ".png" is accepted.
            if (fileName.IndexOf(".bmp", StringComparison.OrdinalIgnoreCase) >= 0				        // загружаемые файлы BMP, JPG, PNG
                || fileName.IndexOf(".jpg", StringComparison.OrdinalIgnoreCase) >= 0
                || fileName.IndexOf(".png", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var tempClassConfiguration = new TrainImage();
                tempClassConfiguration.LoadFromFile(fileName);
                tempClassConfiguration.Label = targetClass;
                tempClassConfiguration.IsTrain = scanOnlyValidElements;
                tempClassConfiguration.IsTest = scanOnlyErrorElements;
                // PackedBytes is cleared here and only filled when a file of the same name exists
                // in the "sil" subfolder.
                tempClassConfiguration.PackedBytes = null;					// файл только на загрузку
                // A file that fails to decode leaves Image null and is neither added nor counted,
                // so the return value counts only usable images.
                if (tempClassConfiguration.Image != null)            // попытаться загрузить изображение
                {
                    _samples.Add(tempClassConfiguration);
                    string soilFileName = Path.Combine(packedFolder, Path.GetFileName(fileName));
                    if (File.Exists(soilFileName))
                    {
                        tempClassConfiguration.LoadPackedFromFile(soilFileName);
                    }
                    addedCount++;
                    // Window size is checked only for training or bootstrap loads; unlabeled and
                    // non-training negatives may have any size.
                    if (scanOnlyValidElements | scanOnlyErrorElements)                   		// если работа не с объектами, то проверять ограничения и не нужно
                    {
                        if (windowSizeKnown)     									// ширина окна уже определена
                        {
                            if (config.WinW != tempClassConfiguration.Image.Width ||
                                config.WinH != tempClassConfiguration.Image.Height)
                            {
                                // Throws mid-loop, so images already added from this folder stay
                                // in the collection.
                                throw new Exception("Размеры картинок обучающей выборки не совпадают");
                            }
                        }
                        else              // размер окна определяется после первого элемента
                        {
                            // The first checked image sets WinW and WinH in the caller's settings
                            // through ref, so every later image in this folder must match it
                            // exactly.
                            if (tempClassConfiguration.Image.Width != config.WinW ||
                                tempClassConfiguration.Image.Height != config.WinH)
                            {
                                config.WinW = tempClassConfiguration.Image.Width;
                                config.WinH = tempClassConfiguration.Image.Height;
                            }
                            windowSizeKnown = true;
                        }
                    }
                }
            }
        }
        return addedCount;
    }

    /// <summary>
    /// Добавление изображения в обучающую выборку.
    /// </summary>
    private void AddImage(Bitmap inputBitmap, int targetClass, bool scanOnlyValidElements, bool scanOnlyErrorElements)
    {
        if (inputBitmap == null)
        {
            return;
        }
        var tempClassConfiguration = new TrainImage();
        tempClassConfiguration.LoadFromBitmap(inputBitmap);
        tempClassConfiguration.Label = targetClass;
        tempClassConfiguration.IsTrain = scanOnlyValidElements;
        tempClassConfiguration.IsTest = scanOnlyErrorElements;
        // Unlike LoadFolder, no window size check is done here, so an in-memory image of any size
        // can enter the training set.
        if (tempClassConfiguration.Image != null)            // попытаться загрузить изображение
        {
            _samples.Add(tempClassConfiguration);
        }
    }

    /// <summary>
    /// Применение генерации обучающей выборки из элементов указанной папки - положительный класс.
    /// </summary>
    public int AddPositiveSamples(string folderPath, ref TrainingSettings config)
    {
        return LoadFolder(folderPath, 1, true, false, ref config);    // все из папки, равен ВСЕГДА истиной
    }

    /// <summary>
    /// Применение генерации обучающей выборки из элементов указанной папки - отрицательный класс.
    /// </summary>
    public int AddNegativeSamples(string folderPath, ref TrainingSettings config)
    {
        return LoadFolder(folderPath, -1, true, false, ref config);    // все из папки, равен ВСЕГДА истиной
    }

    /// <summary>
    /// Загрузка в момент обработки - без класса.
    /// </summary>
    public int AddUnlabeledSamples(string folderPath, ref TrainingSettings config)
    {
        // Label 0 with both flags false keeps these samples out of every weighting pass.
        return LoadFolder(folderPath, 0, false, false, ref config);
    }

    /// <summary>
    /// Загрузка в момент обработки - отрицательный класс.
    /// </summary>
    public int AddNegativeNonTrainingSamples(string folderPath, ref TrainingSettings config)
    {
        return LoadFolder(folderPath, -1, false, false, ref config);
    }

    /// <summary>
    /// Добавление изображения в обучающую выборку - отрицательный класс.
    /// </summary>
    public void AddNegativeImage(Bitmap inputBitmap)
    {
        AddImage(inputBitmap, -1, true, false); 					// равен ВСЕГДА истиной
    }

    /// <summary>
    /// Применение генерации обучающей выборки из элементов указанной папки - положительный класс, ошибочные элементы.
    /// </summary>
    public int AddPositiveBootstrapSamples(string folderPath, ref TrainingSettings config)
    {
        // Bootstrap loads set IsTest instead of IsTrain, so these samples are not weighted until
        // IsTrain is set elsewhere.
        return LoadFolder(folderPath, 1, false, true, ref config);
    }

    /// <summary>
    /// Применение генерации обучающей выборки из элементов указанной папки - ошибочные элементы.
    /// </summary>
    public int AddNegativeBootstrapSamples(string folderPath, ref TrainingSettings config)
    {
        return LoadFolder(folderPath, -1, false, true, ref config);
    }

    /// <summary>
    /// Индексатор, позволяющий получить обучающий объект по порядковому номеру.
    /// </summary>
    public TrainImage this[int index]
    {
        get
        {
            return _samples[index];
        }
    }

    /// <summary>
    /// Количество элементов в множестве обучающих объектов данного
    /// класса.
    /// </summary>
    public int Count
    {
        get
        {
            return _samples.Count;
        }
    }

    /// <summary>
    /// Количество отриц. элементов в множестве обучающих объектов данного
    /// класса.
    /// </summary>
    public int NegativeCount
    {
        get
        {
            int res = 0;
            foreach (TrainImage entry in _samples)
            {
                if (entry.IsTrainingNegative)
                {
                    res++;
                }
            }
            return res;
        }
    }
    /// <summary>
    /// Количество полож. элементов в множестве обучающих объектов данного
    /// класса.
    /// </summary>
    public int PositiveCount
    {
        get
        {
            int res = 0;
            foreach (TrainImage entry in _samples)
            {
                if (entry.IsTrainingPositive)
                {
                    res++;
                }
            }
            return res;
        }
    }
    /// <summary>
    /// Удалить из обучающей выборки элемент с указанным номером.
    /// </summary>
    public void RemoveSample(int index)
    {
        _samples.RemoveAt(index);
    }

    public IEnumerator<TrainImage> GetEnumerator()
    {
        // The enumerator reads the live list, so removing samples while enumerating shifts later
        // items without an error.
        return new SampleEnumerator (_samples);
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    [System.Diagnostics.Conditional("DEBUG")]
    void CheckWeightSum()
    {
        // Runs only in DEBUG builds and discards the sum, so it has no effect on the weights.
        _samples.Sum(t => t.ScoreLow);
    }

    /// <summary>
    /// Изменение весов обучающих примеров с последующей нормировкой.
    /// </summary>
    public void RebalanceWeights(double PLWeight, double NLWeight, double requiredPosStageErr, double requiredNegStageErr)
    {
        double positiveStartWeight = 0;
        double negativeStartWeight = 0;
        foreach (TrainImage sample in _samples)
        {
            if (sample.TrainingFeature != null && sample.IsTrain)    // сигнатура определена
            {
                if (sample.Label == 1)  // положительный пример
                {
                    positiveStartWeight += sample.ScoreLow;
                }
                else if (sample.Label == -1) // отрицательный пример
                {
                    negativeStartWeight += sample.ScoreLow;
                }
            }
        }
        double positiveSum = 0;
        foreach (TrainImage sample in _samples)
        {
            if (sample.TrainingFeature != null && sample.IsTrain)    // сигнатура определена
            {
                if (sample.Label == 1)  // положительный пример
                {
                    // Example: starting sum 0.5, PLWeight 0.1 and required error 0.01 give a
                    // factor of 0.6 * 0.01 / 0.5 = 0.012; a starting sum of 0 gives a division by
                    // zero and NaN weights.
                    sample.ScoreLow *= (positiveStartWeight + PLWeight) * requiredPosStageErr / positiveStartWeight;
                    positiveSum += sample.ScoreLow;
                }
                else if (sample.Label == -1) // отрицательный пример
                {
                    sample.ScoreLow *= (negativeStartWeight + NLWeight) * requiredNegStageErr / negativeStartWeight;
                    // Negative weights are added to the same sum as positive weights, so the
                    // division below uses one shared total.
                    positiveSum += sample.ScoreLow;
                }
            }
        }
        double positiveEnd = 0.0;
        double negativeEnd = 0.0;
        foreach (TrainImage sample in _samples)
        {
            if (sample.TrainingFeature != null && sample.IsTrain)    // сигнатура определена
            {
                if (sample.Label == 1)  // положительный пример
                {
                    sample.ScoreLow /= positiveSum;
                    positiveEnd += sample.ScoreLow;
                }
                if (sample.Label == -1)  // отрицательный пример
                {
                    sample.ScoreLow /= positiveSum;
                    negativeEnd += sample.ScoreLow;
                }
            }
        }
    }

    /// <summary>
    /// Проставляет веса каждому обучающему образцу.
    /// </summary>
    public void InitializeWeights(double PWeight, double NWeight)
    {
        // Example: PWeight 1 and NWeight 3 give 0.25 and 0.75, each split evenly over its class;
        // both zero gives NaN.
        double pProb = PWeight / (PWeight + NWeight);
        double nProb = NWeight / (PWeight + NWeight);
        // The minimum of 1 avoids a division by zero when a class is empty; the counts come from
        // IsTrainingPositive and IsTrainingNegative, not from the Signature and IsTrain check
        // below.
        int mp = Math.Max(1, PositiveCount);
        int mn = Math.Max(1, NegativeCount);
        foreach (TrainImage sample in _samples)
        {
            if (sample.TrainingFeature != null && sample.IsTrain)
            {
                if (sample.Label == 1)
                {
                    sample.ScoreLow = pProb / mp;
                }
                if (sample.Label == -1)
                {
                    sample.ScoreLow = nProb / mn;
                }
            }
        }
    }

    /// <summary>
    /// Проставляет веса каждому обучающему образцу.
    /// </summary>
    public void ApplyStageErrorWeights(TrainingSettings settings)
    {
        double pProb;
        double nProb;
        // The reciprocals make the class with the smaller required error get the larger share; if
        // either value is not positive, both classes get an equal share.
        if (settings.RequiredPosStageErr > 0 && settings.RequiredNegStageErr > 0)
        {
            pProb = 1.0 / settings.RequiredPosStageErr;
            nProb = 1.0 / settings.RequiredNegStageErr;
        }
        else
        {
            pProb = 1.0;
            nProb = 1.0;
        }
        double prSum = pProb + nProb;
        double PWeight = 0;
        double NWeight = 0;
        foreach (TrainImage sample in _samples)
        {
            if (sample.TrainingFeature != null && sample.IsTrain)
            {
                if (sample.Label == 1)
                {
                    PWeight += sample.ScoreLow;
                }
                else if (sample.Label == -1)
                {
                    NWeight += sample.ScoreLow;
                }
            }
        }
        // Keeps the divisors below nonzero when a class has no weight, so that class's factor
        // stays finite and is only applied to an empty set.
        PWeight = Math.Max(PWeight, double.Epsilon);
        NWeight = Math.Max(NWeight, double.Epsilon);
        double S = PWeight + NWeight;
        // The total weight S is kept and split in the ratio pProb to nProb. Example: errors 0.01
        // and 0.5 give 100 and 2, so positives receive 100/102 of S.
        double multF_P = pProb * S / (PWeight * prSum);
        double multF_N = nProb * S / (NWeight * prSum);
        foreach (TrainImage sample in _samples)
        {
            if (sample.TrainingFeature != null && sample.IsTrain)
            {
                if (sample.Label == 1)
                {
                    sample.ScoreLow *= multF_P;
                }
                else if (sample.Label == -1)  // отрицательный пример
                {
                    sample.ScoreLow *= multF_N;
                }
            }
        }
    }
        
    /// <summary>
    /// Enumerates the shared list directly, without a copy or a version check.
    /// </summary>
    public class SampleEnumerator : IEnumerator<TrainImage>
    {
        // Enumerators are positioned before the first element
        // until the first MoveNext() call.
        int position = -1;

        private readonly List<TrainImage> _items;

        public SampleEnumerator(List<TrainImage> list)
        {
            _items = list;
        }

        public TrainImage CurrentSample
        {
            get
            {
                // Reading before MoveNext or after the end throws, because position is then -1 or
                // Count.
                return _items[position];
            }
        }

        TrainImage IEnumerator<TrainImage>.Current
        {
            get
            {
                return CurrentSample;
            }
        }

        public void Dispose()
        {

        }

        object IEnumerator.Current
        {
            get
            {
                return CurrentSample;
            }
        }

        public bool MoveNext()
        {
            position++;
            return (position < this._items.Count);
        }


        public void Reset()
        {
            position = -1;
        }

    }

}
