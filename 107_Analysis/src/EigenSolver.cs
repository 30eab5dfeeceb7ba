using System;

/// <summary>
/// Eigen decomposition of a symmetric matrix (the graph Laplacian that ColorClusterAnalyzer splits
/// colour clusters by), by cyclic Jacobi rotations.
/// </summary>
public static class EigenSolver
{
	private const int MaxSweeps = 100;

	/// <summary>
	/// values: N x 1, eigenvalue k in row k, column 0; vectors: N x N, eigenvector k in column k
	/// (unit length). The input matrix is left as it was.
	/// </summary>
	public static void Decompose(double[,] matrix, out double[,] values, out double[,] vectors)
	{
		int n = matrix.GetLength(0);
		double[,] a = (double[,])matrix.Clone();
		vectors = new double[n, n];
		for (int i = 0; i < n; i++)
			vectors[i, i] = 1.0;

		for (int sweep = 0; sweep < MaxSweeps; sweep++)
		{
			double offDiagonal = 0.0;
			for (int p = 0; p < n; p++)
				for (int q = p + 1; q < n; q++)
					offDiagonal += a[p, q] * a[p, q];
			if (offDiagonal < 1e-22)
				break;

			for (int p = 0; p < n; p++)
			{
				for (int q = p + 1; q < n; q++)
				{
					if (Math.Abs(a[p, q]) < 1e-300)
						continue;
					double theta = (a[q, q] - a[p, p]) / (2.0 * a[p, q]);
					double t = Math.Sign(theta == 0.0 ? 1.0 : theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1.0));
					double c = 1.0 / Math.Sqrt(t * t + 1.0);
					double s = t * c;
					for (int k = 0; k < n; k++)
					{
						double akp = a[k, p];
						double akq = a[k, q];
						a[k, p] = c * akp - s * akq;
						a[k, q] = s * akp + c * akq;
					}
					for (int k = 0; k < n; k++)
					{
						double apk = a[p, k];
						double aqk = a[q, k];
						a[p, k] = c * apk - s * aqk;
						a[q, k] = s * apk + c * aqk;
					}
					for (int k = 0; k < n; k++)
					{
						double vkp = vectors[k, p];
						double vkq = vectors[k, q];
						vectors[k, p] = c * vkp - s * vkq;
						vectors[k, q] = s * vkp + c * vkq;
					}
				}
			}
		}

		values = new double[n, 1];
		for (int i = 0; i < n; i++)
			values[i, 0] = a[i, i];
	}
}
