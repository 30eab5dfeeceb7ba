using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Analysis;

/// <summary>
/// Ordered by the fourth mean component, so Dimensions must be at least 4 for CompareTo.
/// </summary>
public class MultivariateGaussian : IComparable<MultivariateGaussian>
{
    public int Dimensions;									// Размерность пространства заданного распределения

    public double[] Mean;								// Мат. ожидание

    public double[,] Covariance;								// Ковариационная матрица Sigma

    public double[,] InverseCovariance;								// Для оптимизации, обратная ковариационная матрица Sigma Inverse

    /// <summary>
    /// Starts at 1, which only makes ProbabilityDensity return a bounded density once set.
    /// </summary>
    public double Norm;								// Норма распределения D

    public double Score;

    public int FeatureIndex;									// Класс распределения

    public int SampleCount;									// число обучающих примеров задействованых при определении распределения

    public List<double[]> Samples;

    public MultivariateGaussian(int dimension)						// Конструктор - входная размерность пространства для распределения
    {

        Dimensions = dimension;
        Mean = new double[dimension];
        for (int i = 0; i < dimension; i++)
        {
            Mean[i] = 0;
        }

        Covariance = new double[dimension, dimension];

        InverseCovariance = new double[dimension, dimension];

        Norm = 1;
        FeatureIndex = -1;
        SampleCount = 0;

        Samples = new List<double[]>();
    }

    /// <summary>
    /// Вычисление значения плотности вероятности точки из признакового пространства в заданном распределении
    /// </summary>
    public unsafe double ProbabilityDensity(double* point, int length)
    {
        double exponent = 0;

        // Only the diagonal of Covariance is used, so features are treated as independent; a zero
        // variance gives an infinite or NaN term.
        for (int i = 0; i < length; i++)
        {
            exponent += (point[i] - Mean[i])
                                * (point[i] - Mean[i])
                                / Covariance[i, i];
        }
        exponent *= -0.5;
        const int cInfinitValue = 100;                                              // значение заменяющее бесконечность
        
        double density = Norm * Math.Exp(exponent);
        // защита от бесконечности
        if (density > cInfinitValue)								// не допустить переполнения при интегрировании
        {
            density = cInfinitValue;
        }
        else if (Double.IsNaN(density))
        {
            density = 0;
        }
        return density;
    }

    public int CompareTo(MultivariateGaussian distribution)
    {
        return Mean[3].CompareTo(distribution.Mean[3]);
    }
}
