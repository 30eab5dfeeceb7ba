using System;
using System.Collections.Generic;
using System.Drawing;

/// <summary>
/// Описывает базовый класс для ансамблей классификаторов, основанных на бустинге,
/// например AdaBoost, Logit Boost, Real Boost (Gental Boost) и т.д.
/// </summary>
public abstract class BoostTrainer
{
    /// <summary>
    /// Set only through Scorer, which also reloads minError, maxError and totalWeight; Evaluate
    /// fails on a null reference until a scorer has been assigned.
    /// </summary>
    private IMixtureScorer scorer;

    /// <summary>
    /// Сообщения о ходе обучения.
    /// </summary>
    public static EventHandler<MessageEventArgs> ProgressChanged;

    /// <summary>
    /// Пул слабых классификаторов.
    /// </summary>
    public List<LayerStack> Classifiers;

    /// <summary>
    /// Список объектов, из которого получен пул слабых классификаторов.
    /// </summary>
    public IObjectList ObjectPool;

    /// <summary>
    /// Count reported by the object list, including null entries that are not added to Classifiers,
    /// so it can be larger than Classifiers.Count.
    /// </summary>
    private int poolSize;

    protected readonly TrainingSettings trainingParams;

    /// <summary>
    /// Holds the classifier of the current Train call so derived classes can reach it from
    /// SelectClassifier.
    /// </summary>
    protected Classifier2 CurrentContext;

    /// <summary>
    /// Taken from the scorer's initial error; it seeds the best error in SelectBestClassifier, so a
    /// candidate must beat it to be chosen.
    /// </summary>
    private double totalWeight;

    /// <summary>
    /// Lower bound for an acceptable error from Train; below it training stops with
    /// TrainingException.
    /// </summary>
    private double minError;

    private double maxError;

    #region Методы (3 abstract, 1 virtual)

    /// <summary>
    /// Когда переопределен в наследнике, добавляет слабый классификатор в обучаемый классификатор.
    /// </summary>
    /// <param name="classifier">Обучаемый классификатор.</param>
    /// <param name="weakClassifier">Выбранный слабый классификатор.</param>
    /// <param name="images">Обучающие изображения.</param>
    /// <param name="error">Ошибка выбранного слабого классификатора.</param>
    protected abstract void ApplyClassifier(Classifier2 classifier, LayerStack weakClassifier, ref SampleCollection images, double error);

    /// <summary>
    /// Когда переопределен в наследнике, выбирает слабый классификатор.
    /// </summary>
    /// <param name="images">Обучающие изображения.</param>
    /// <param name="error">Ошибка выбранного классификатора — выходной параметр.</param>
    /// <returns>Выбранный слабый классификатор.</returns>
    protected abstract LayerStack SelectClassifier(SampleCollection images, out double error);

    /// <summary>
    /// Когда переопределен в наследнике, определяет, лучше ли полученный результат ошибки прошлого.
    /// </summary>
    /// <param name="currentError">Проверяемая ошибка.</param>
    /// <param name="bestError">Лучшая на данный момент ошибка.</param>
    /// <returns>Истенно, если currentError лучше bestError; иначе — ложь.</returns>
    protected abstract bool IsBetter(double currentError, double bestError);

    /// <summary>
    /// Определяет лучший слабый классификатор.
    /// </summary>
    /// <param name="weakClassifiers">Слабые классификаторы.</param>
    /// <param name="images">Обучающие изображения.</param>
    /// <param name="bestError">Лучшая ошибка — выходной параметр.</param>
    /// <returns>Лучший слабый классификатор.</returns>
    protected virtual LayerStack SelectBestClassifier(List<LayerStack> weakClassifiers, SampleCollection images, out double bestError)
    {
        LayerStack bestWeakClassifier = null;
        // Starting from the scorer's initial value means that with an empty candidate list, or no
        // candidate better than it, the result is null and Train throws "not found".
        bestError = totalWeight;

        foreach (LayerStack w in weakClassifiers)
        {
            double weightedError = Evaluate(w, images);
            // Ties keep the earlier candidate whenever IsBestResult is strict, so pool order
            // decides between equal errors.
            if (IsBetter(weightedError, bestError))
            {
                bestWeakClassifier = w;
                bestError = weightedError;
            }
        }

        return bestWeakClassifier;
    }
    #endregion

    /// <summary>
    /// Метка обучаемого классификатора.
    /// </summary>
    public string Label = "";

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="BoostTrainer" />.
    /// </summary>
    /// <param name="settings">Параметры обучения.</param>
    protected BoostTrainer(TrainingSettings settings)
    {
        if (settings == null)
        {
            // The reported parameter name differs from the constructor's argument name.
            throw new ArgumentNullException("param");
        }

        trainingParams = settings;
        Classifiers = new List<LayerStack>();
    }

    /// <summary>
    /// Способ оценки слабых классификаторов; при установке считывает границы ошибки.
    /// </summary>
    protected IMixtureScorer Scorer
    {
        get
        {
            return scorer;
        }
        set
        {
            scorer = value;
            // Assigning null throws here, after the field is already set to null.
            scorer.GetStatistics(out minError, out maxError, out totalWeight);
        }
    }

    /// <summary>
    /// Оценивает слабый классификатор на обучающих изображениях.
    /// </summary>
    public double Evaluate(LayerStack weakClassifier, SampleCollection images)
    {
        return scorer.ComputeScore(weakClassifier, images);
    }

    /// <summary>
    /// Выполняет шаг обучения: выбирает слабый классификатор и добавляет его в классификатор.
    /// </summary>
    /// <param name="classifier">Обучаемый классификатор.</param>
    /// <param name="images">Обучающие изображения.</param>
    /// <param name="stage">Номер шага обучения.</param>
    /// <returns>Ошибка выбранного слабого классификатора.</returns>
    public double Train(Classifier2 classifier, ref SampleCollection images, int stage)
    {
        CurrentContext = classifier;

        double error;
        LayerStack bestWeakClassifier = SelectClassifier(images, out error);

        // Range checks come before the null check, so an empty selection reports a range error if
        // the returned error lies outside the bounds; for Gentle Boost the initial error equals
        // maxError and passes.
        if (error > maxError)
        {
            throw new TrainingException(string.Format("ошибка классификатора больше {0}", maxError));
        }

        if (error < minError)
        {
            throw new TrainingException(string.Format("ошибка классификатора меньше {0}", minError));
        }

        if (bestWeakClassifier == null)
        {
            throw new TrainingException("слабый классификатор не найден");
        }

        // images is passed by ref so a derived class may replace the collection; the caller then
        // sees the new one.
        ApplyClassifier(classifier, bestWeakClassifier, ref images, error);
        return error;
    }

    private static double Ratio(int count, int total)
    {
        // An empty subset gives 0 instead of dividing by zero, so "no images" is indistinguishable
        // from "no errors".
        return total > 0 ? (double)count / total : 0d;
    }

    /// <summary>
    /// errors must be at least images.Count long and indexed like images; entries for skipped
    /// images are left untouched from earlier calls.
    /// </summary>
    private double ComputeErrorRatio(Classifier2 classifier, SampleCollection images, sbyte[] errors, SamplePredicate predicate)
    {
        int errorCount = 0;
        int total = 0;

        for (int index = 0; index < images.Count; index++)
        {
            TrainImage image = images[index];
            if (!predicate(image))
                continue;

            // The classifier is updated with each image's processor before classifying; the result
            // depends on this state.
            classifier.UpdateRectPos(image.TrainingFeature);
            total++;

            double confidence;
            // A zero classifier output or zero label counts as an error, because Math.Sign of zero
            // is not positive.
            if (Math.Sign(classifier.IsObject(image.TrainingFeature, 0, 0, 1d, out confidence) * image.Label) > 0)
            {
                errors[index] = 0;
            }
            else
            {
                errorCount++;
                errors[index] = 1;
            }
        }

        return Ratio(errorCount, total);
    }

    /// <summary>
    /// Возвращает долю ошибок на обучающих изображениях и отмечает ошибочные изображения.
    /// </summary>
    public double ComputePositiveRatio(Classifier2 classifier, SampleCollection images, sbyte[] errors)
    {
        return ComputeErrorRatio(classifier, images, errors, image => image.IsTrain);
    }

    /// <summary>
    /// Возвращает долю ошибок на тестовых изображениях и отмечает ошибочные изображения.
    /// </summary>
    public double ComputeNegativeRatio(Classifier2 classifier, SampleCollection images, sbyte[] errors)
    {
        return ComputeErrorRatio(classifier, images, errors, image => image.IsTest);
    }

    /// <summary>
    /// Same count as the overload above without marking individual images.
    /// </summary>
    private double ComputeErrorRatio(Classifier2 classifier, SampleCollection images, SamplePredicate predicate)
    {
        int errorCount = 0;
        int total = 0;

        foreach (TrainImage image in images)
        {
            if (!predicate(image))
                continue;

            classifier.UpdateRectPos(image.TrainingFeature);
            total++;

            double confidence;
            if (Math.Sign(classifier.IsObject(image.TrainingFeature, 0, 0, 1d, out confidence) * image.Label) <= 0)
            {
                errorCount++;
            }
        }

        return Ratio(errorCount, total);
    }

    /// <summary>
    /// Возвращает долю ошибок на положительных обучающих изображениях.
    /// </summary>
    public double ComputeTruePositiveRatio(Classifier2 classifier, SampleCollection images)
    {
        return ComputeErrorRatio(classifier, images, image => image.IsTrainingPositive);
    }

    /// <summary>
    /// Возвращает долю ошибок на отрицательных обучающих изображениях.
    /// </summary>
    public double ComputeTrueNegativeRatio(Classifier2 classifier, SampleCollection images)
    {
        return ComputeErrorRatio(classifier, images, image => image.IsTrainingNegative);
    }

    /// <summary>
    /// Возвращает долю ошибок на положительных тестовых изображениях.
    /// </summary>
    public double ComputeFalsePositiveRatio(Classifier2 classifier, SampleCollection images)
    {
        return ComputeErrorRatio(classifier, images, image => image.IsTestPositive);
    }

    /// <summary>
    /// Возвращает долю ошибок на отрицательных тестовых изображениях.
    /// </summary>
    public double ComputeFalseNegativeRatio(Classifier2 classifier, SampleCollection images)
    {
        return ComputeErrorRatio(classifier, images, image => image.IsTestNegative);
    }

    private double ComputeCascadeErrorRatio(CascadeClassifier classifier, SampleCollection images, sbyte[] errors, SamplePredicate predicate)
    {
        int errorCount = 0;
        int total = 0;

        for (int index = 0; index < images.Count; index++)
        {
            TrainImage image = images[index];
            if (!predicate(image))
                continue;

            classifier.Update(image.TrainingFeature);
            total++;

            double confidence;
            // Only -1 counts as rejection; any other cascade result is treated as +1.
            int verdict = classifier.Classify(image.TrainingFeature, 0, 0, 1d, out confidence, null) == -1 ? -1 : 1;
            if (Math.Sign(verdict * image.Label) > 0)
            {
                errors[index] = 0;
            }
            else
            {
                errorCount++;
                errors[index] = 1;
            }
        }

        return Ratio(errorCount, total);
    }

    /// <summary>
    /// Возвращает долю ошибок каскада на обучающих изображениях и отмечает ошибочные изображения.
    /// </summary>
    public double ComputePositiveRatioIntegral(CascadeClassifier classifier, SampleCollection images, sbyte[] errors)
    {
        return ComputeCascadeErrorRatio(classifier, images, errors, image => image.IsTrain);
    }

    /// <summary>
    /// Возвращает долю ошибок каскада на тестовых изображениях и отмечает ошибочные изображения.
    /// </summary>
    public double ComputeNegativeRatioIntegral(CascadeClassifier classifier, SampleCollection images, sbyte[] errors)
    {
        return ComputeCascadeErrorRatio(classifier, images, errors, image => image.IsTest);
    }

    /// <summary>
    /// Начальное значение ошибки при выборе лучшего слабого классификатора.
    /// </summary>
    protected double TotalWeight
    {
        get
        {
            return totalWeight;
        }
    }

    /// <summary>
    /// Заполняет пул слабых классификаторов и подготавливает обучающие изображения.
    /// </summary>
    /// <param name="context">Контекст обработки кадров.</param>
    /// <param name="images">Набор изображений для обучения.</param>
    /// <returns>Размер пула слабых классификаторов.</returns>
    public int InitializePool(IProcessingContext context, SampleCollection images)
    {
        if (trainingParams == null)
        {
            throw new Exception("Params == null");
        }

        if (images == null)
        {
            throw new Exception("TrainImages == null");
        }

        // The pool and Classifiers are built only once; later calls reuse them and still return
        // the poolSize from that first build.
        if (ObjectPool == null)
        {
            IObjectList pool = context.GetObjectList();
            // The object list is shifted to the training window size before it is handed to frame
            // processors.
            pool.ShiftRange(trainingParams.WinW, trainingParams.WinH);
            ObjectPool = pool;
            poolSize = pool.GetCount();

            for (int i = 0; i < poolSize; i++)
            {
                LayerStack layer = pool.GetAt(i);
                if (layer != null)
                {
                    Classifiers.Add(layer);
                }
            }
        }

        bool resetDone = false;
        foreach (TrainImage image in images)
        {
            // Images that already have a processor are skipped, so repeated calls only process new
            // images.
            if (image.TrainingFeature == null)
            {
                IFrameProcessor processor = context.GetFrameProcessor();
                int size = image.ImageSize;
                processor.ProcessFrame(image.EncodedBytes, image.Image.Width, image.Image.Height, size, ObjectPool, Rectangle.Empty);
                image.TrainingFeature = processor;

                // Only the first newly processed training image resets its processor for every
                // pool classifier; other processors are not reset here.
                if (!resetDone && image.IsTrain)
                {
                    resetDone = true;
                    foreach (LayerStack layer in Classifiers)
                    {
                        processor.Reset(layer);
                    }
                }
            }
        }

        return poolSize;
    }

    #region Другие члены

    /// <summary>
    /// Описывает исключение, возникающее при обучении классификатора.
    /// </summary>
    public class TrainingException : Exception
    {
        /// <summary>
        /// Описывает диагностический текст класса <see cref="TrainingException" />.
        /// </summary>
        public readonly string ErrorText;

        /// <summary>
        /// Инициализирует новый экземпляр класса TrainingException.
        /// </summary>
        public TrainingException(string message)
        {
            // The text is stored only in ErrorText; the base Exception message stays at its
            // default.
            ErrorText = message;
        }
    }

    /// <summary>
    /// Декларация метода отбора изображений для подсчета ошибки.
    /// </summary>
    /// <param name="image">Проверяемое изображение.</param>
    /// <returns>Возвращает истину, если изображение учитывается; иначе ложь.</returns>
    public delegate bool SamplePredicate(TrainImage image);
    #endregion
}
