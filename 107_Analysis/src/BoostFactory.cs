/*
 * Provides two IMixtureScorer strategies that score a weak classifier against weighted training
 * images and then add it to a Classifier2 while reweighting those images. Only images with IsTrain
 * set take part, and ScoreLow holds each image's current weight. RealBoostTrainer scores by a
 * weighted label–response correlation and derives the stage weight and new image weights from that
 * same correlation. GentleBoostTrainer scores by weighted squared error, derives a step from two
 * weight sets (ScoreLow and its normalized inverse ScoreHigh) and reweights exponentially.
 * GetStatistics supplies each strategy's error bounds and starting error.
 */
using System;

/// <summary>
/// Описывает оценку и обновление весов по методу Real Boost.
/// </summary>
public class RealBoostTrainer : IMixtureScorer
{
    /// <summary>
    /// Sums ScoreLow * Label * response over training images and divides by the largest absolute
    /// response. For example, weights 0.5 and 0.5, labels +1 and -1, responses 2 and -1 give 1.0 +
    /// 0.5 = 1.5, max 2, correlation 0.75.
    /// </summary>
    private void ComputeCorrelation(LayerStack weakClassifier, SampleCollection images, out double correlation, out double maxResponse)
    {
        maxResponse = 0d;
        correlation = 0d;

        for (int length = images.Count, i = 0; i < length; i++)
        {
            TrainImage image = images[i];
            if (!image.IsTrain)
                continue;

            double response;
            if (image.PackedBytes != null)
            {
                // With PackedBytes present, a failed TryMatch yields -1, which also counts as
                // magnitude 1 toward maxResponse.
                if (image.TrainingFeature.TryMatch(image.PackedBytes, weakClassifier))
                    response = image.TrainingFeature.ComputeDistance(0, 0, weakClassifier);
                else
                    response = -1d;
            }
            else
            {
                response = image.TrainingFeature.ComputeDistance(0, 0, weakClassifier);
            }

            if (Math.Abs(response) > maxResponse)
                maxResponse = Math.Abs(response);

            correlation += image.ScoreLow * image.Label * response;
        }

        // If every response is zero, the correlation is left at zero.
        if (maxResponse > 0d)
            correlation /= maxResponse;
    }

    /// <summary>
    /// Возвращает взвешенную корреляцию откликов слабого классификатора с метками.
    /// </summary>
    public double ComputeScore(LayerStack weakClassifier, SampleCollection images)
    {
        double correlation, maxResponse;
        // Only the correlation is the score; maxResponse is used just by TryUpdate.
        ComputeCorrelation(weakClassifier, images, out correlation, out maxResponse);
        return correlation;
    }

    /// <summary>
    /// Добавляет слабый классификатор с рассчитанным весом и при необходимости обновляет веса изображений.
    /// </summary>
    /// <returns>Истенно, если классификатор добавлен; иначе — ложь.</returns>
    public bool TryUpdate(Classifier2 classifier, LayerStack weakClassifier, ref SampleCollection images, bool updateWeights)
    {
        double correlation, maxResponse;
        ComputeCorrelation(weakClassifier, images, out correlation, out maxResponse);

        // A correlation under 1e-07, negative included, adds nothing and returns false after
        // setting IsEnabled.
        if (correlation < 1e-07)
        {
            classifier.IsEnabled = true;
            return false;
        }

        double alpha;
        // Near correlation 1 the logarithm would diverge, so alpha is fixed at 1 and IsEnabled is
        // set, but the classifier is still added.
        if (Math.Abs(correlation - 1d) < 1e-07)
        {
            alpha = 1d;
            classifier.IsEnabled = true;
        }
        else
        {
            // For example, correlation 0.6 and maxResponse 2 give 0.5 * ln(1.6 / 0.4) / 2 ≈ 0.347.
            alpha = 0.5 * Math.Log((1d + correlation) / (1d - correlation)) / maxResponse;
        }

        classifier.AddStageClassifier(weakClassifier, alpha);

        if (updateWeights)
        {
            UpdateWeights(weakClassifier, ref images, correlation, maxResponse);
        }

        return true;
    }

    private void UpdateWeights(LayerStack weakClassifier, ref SampleCollection images, double correlation, double maxResponse)
    {
        // Returns early when |correlation| is near 1, where norm would divide by nearly zero.
        if (Math.Abs(Math.Abs(correlation) - 1d) < 1e-06)
            return;

        double sum = 0d;
        double scale = correlation / maxResponse;
        double norm = 1d / (1d - correlation * correlation);

        foreach (TrainImage image in images)
        {
            if (!image.IsTrain)
                continue;

            // Unlike ComputeCorrelation, responses come straight from ComputeDistance, with no
            // PackedBytes check.
            double factor = image.TrainingFeature.ComputeDistance(0, 0, weakClassifier);
            factor *= image.Label;
            factor *= scale;
            // Factor is (1 - label * response * correlation / maxResponse) / (1 - correlation²).
            // With correlation 0.5, maxResponse 1 and response 1, label +1 gives 0.667 and label
            // -1 gives 2.0, so disagreeing images gain weight.
            factor = 1d - factor;
            factor *= norm;
            image.ScoreLow *= factor;
            sum += image.ScoreLow;
        }

        // Rescales so the training weights sum to 1.
        foreach (TrainImage image in images)
        {
            if (image.IsTrain)
                image.ScoreLow /= sum;
        }
    }

    /// <summary>
    /// Возвращает нижнюю и верхнюю границы ошибки и начальное значение ошибки.
    /// </summary>
    public void GetStatistics(out double minError, out double maxError, out double initialError)
    {
        minError = 0d;
        // Error is bounded to 0..1.000001 and starts at 0.
        maxError = 1.000001;
        initialError = 0d;
    }

    public RealBoostTrainer()
    {
    }
}

/// <summary>
/// Описывает оценку и обновление весов по методу Gentle Boost.
/// </summary>
public class GentleBoostTrainer : IMixtureScorer
{
    /// <summary>
    /// Возвращает взвешенную квадратичную ошибку слабого классификатора.
    /// </summary>
    public double ComputeScore(LayerStack weakClassifier, SampleCollection images)
    {
        // Sums ScoreLow * (Label - response)² over training images.
        double error = 0d;

        for (int length = images.Count, i = 0; i < length; i++)
        {
            TrainImage image = images[i];
            if (!image.IsTrain)
                continue;

            double response;
            if (image.PackedBytes != null)
            {
                // A failed TryMatch sets the response opposite to the label, so for labels ±1 the
                // squared difference is 4.
                if (image.TrainingFeature.TryMatch(image.PackedBytes, weakClassifier))
                    response = image.TrainingFeature.ComputeDistance(0, 0, weakClassifier);
                else if (image.Label == -1)
                    response = 1d;
                else
                    response = -1d;
            }
            else
            {
                response = image.TrainingFeature.ComputeDistance(0, 0, weakClassifier);
            }

            double difference = image.Label - response;
            error += image.ScoreLow * difference * difference;
        }

        return error;
    }

    /// <summary>
    /// Добавляет слабый классификатор с рассчитанным весом и обновляет веса изображений.
    /// </summary>
    /// <returns>Истенно, если классификатор добавлен; иначе — ложь.</returns>
    public bool TryUpdate(Classifier2 classifier, LayerStack weakClassifier, ref SampleCollection images, bool updateWeights)
    {
        // ScoreHigh must be refreshed from the current ScoreLow before ComputeStep reads it.
        NormalizeScores(ref images);

        double step;
        try
        {
            step = ComputeStep(weakClassifier, ref images);
        }
        catch (ApplicationException)
        {
            // When the step is rejected, an empty classifier still receives this weak classifier
            // with weight 1. IsEnabled is then set and false returned, leaving ScoreLow unchanged.
            if (classifier.FeatureCount == 0)
            {
                classifier.AddStageClassifier(weakClassifier, 1d);
            }

            classifier.IsEnabled = true;
            return false;
        }

        classifier.AddStageClassifier(weakClassifier, step);

        double sum = 0d;
        foreach (TrainImage image in images)
        {
            if (!image.IsTrain)
                continue;

            double response = image.TrainingFeature.ComputeDistance(0, 0, weakClassifier);
            // For example, step 0.5 and response 1 give exp(-0.5) ≈ 0.607 for label +1 and
            // exp(0.5) ≈ 1.649 for label -1.
            double factor = Math.Exp(-image.Label * step * response);
            image.ScoreLow *= factor;
            sum += image.ScoreLow;
        }

        foreach (TrainImage image in images)
        {
            if (image.IsTrain)
                image.ScoreLow /= sum;
        }

        return true;
    }

    /// <summary>
    /// Sets ScoreHigh to 1 / ScoreLow normalized over training images; ScoreLow 0.25 and 0.75 give
    /// inverses 4 and 1.333, hence ScoreHigh 0.75 and 0.25.
    /// </summary>
    private void NormalizeScores(ref SampleCollection images)
    {
        double sum = 0d;

        foreach (TrainImage image in images)
        {
            if (image.IsTrain)
            {
                image.ScoreHigh = 1d / image.ScoreLow;
                sum += image.ScoreHigh;
            }
        }

        foreach (TrainImage image in images)
        {
            if (image.IsTrain)
                image.ScoreHigh /= sum;
        }
    }

    private double ComputeStep(LayerStack weakClassifier, ref SampleCollection images)
    {
        double positiveLow = 0d;
        double negativeLow = 0d;
        double positiveHigh = 0d;
        double negativeHigh = 0d;

        foreach (TrainImage image in images)
        {
            if (!image.IsTrain)
                continue;

            double response = image.TrainingFeature.ComputeDistance(0, 0, weakClassifier);
            // Label 1 counts as positive; every other label goes to the negative sums.
            if (image.Label == 1)
            {
                positiveLow += response * image.ScoreLow;
                positiveHigh += response * image.ScoreHigh;
            }
            else
            {
                negativeLow += response * image.ScoreLow;
                negativeHigh += response * image.ScoreHigh;
            }
        }

        // For example, positiveLow 0.4, positiveHigh 0.3, negativeLow -0.2 and negativeHigh -0.1
        // give 0.28 + 0.22 = 0.5.
        double step = positiveLow * (1d - positiveHigh) - negativeLow * (1d - negativeHigh);
        // The step is rejected if its sign opposes positiveLow - negativeLow or if positiveLow +
        // negativeLow is near zero; the example above passes, since 0.5 * 0.6 > 0 and the sum is
        // 0.2.
        if (step * (positiveLow - negativeLow) < 0d || Math.Abs(positiveLow + negativeLow) < 1e-07)
        {
            throw new ApplicationException();
        }

        return step;
    }

    /// <summary>
    /// Возвращает нижнюю и верхнюю границы ошибки и начальное значение ошибки.
    /// </summary>
    public void GetStatistics(out double minError, out double maxError, out double initialError)
    {
        minError = 0d;
        // Squared error has no finite upper bound here, and double.MaxValue is also the starting
        // error.
        maxError = double.MaxValue;
        initialError = double.MaxValue;
    }

    public GentleBoostTrainer()
    {
    }
}
