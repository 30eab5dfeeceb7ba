/*
 * Holds one Gaussian-style kernel over a fixed number of dimensions. It scores points using only
 * the diagonal of Variances, scaled by Normalizer. Instances sort by their fourth mean component.
 */
using System;
using System.Collections.Generic;

public class KernelDistribution : IComparable<KernelDistribution>
{
	#region Параметры

	public int Dimensions;
	public double[] Mean;
	public double[,] Variances;
	public double[,] Covariance;
	public double Normalizer;
	public double Weight;
	public int ClusterId;
	public int SampleCount;
	public List<double[]> SampleVectors;

	#endregion

	#region Конструкторы

	public KernelDistribution(int dimensions)
	{
		Dimensions = dimensions;
		Mean = new double[dimensions];

		for (int k = 0; k < dimensions; k++)
		{
			Mean[k] = 0;
		}

		Variances = new double[dimensions, dimensions];
		Covariance = new double[dimensions, dimensions];
		Normalizer = 1.0;
		ClusterId = -1;
		SampleCount = 0;
		SampleVectors = new List<double[]>();
	}

	#endregion

	#region Методы

	/// <summary>
	/// Computes Normalizer·exp(−½·Σ(x−μ)²/σ²) over the first length coordinates, so a point equal
	/// to Mean gives Normalizer. Results above 100 are capped and NaN becomes 0.
	/// </summary>
	public unsafe double Evaluate(double* point, int length)
	{
		double sum = 0;

		for (int k = 0; k < length; k++)
			sum += (point[k] - Mean[k]) * (point[k] - Mean[k]) / Variances[k, k];

		sum *= -0.5;

		double value = Normalizer * Math.Exp(sum);

		if (value > 100)
		{
			value = 100;
		}
		else if (Double.IsNaN(value))
		{
			value = 0;
		}

		return value;
	}

	/// <summary>
	/// Both kernels need at least 4 dimensions.
	/// </summary>
	public int CompareTo(KernelDistribution distribution)
	{
		return Mean[3].CompareTo(distribution.Mean[3]);
	}

	#endregion
}
