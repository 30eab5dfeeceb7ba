/*
 * Exception types for matrix and vector operations, all derived from ApplicationException;
 * MatrixOperationException carries a caller-supplied message, while every other type has a fixed
 * message. All of them are internal to this assembly.
 */
using System;

internal class MatrixOperationException : ApplicationException
{
    public MatrixOperationException(String message)
        : base(message)
    {
    }
}

#region IPP exceptions

internal class NullMatrixException : ApplicationException
{
    public NullMatrixException()
        : base("To do this operation, matrix can not be null")
    {
    }
}

internal class MatrixDimensionException : ApplicationException
{
    public MatrixDimensionException()
        : base("Dimension of the two matrices not suitable for this operation !")
    {
    }
}

internal class NonSquareMatrixException : ApplicationException
{
    public NonSquareMatrixException()
        : base("To do this operation, matrix must be a square matrix !")
    {
    }
}

/// <summary>
/// Its message covers inverting a matrix whose determinant is zero.
/// </summary>
internal class ZeroDeterminantException : ApplicationException
{
    public ZeroDeterminantException()
        : base("Determinent of matrix equals zero, inverse can't be found !")
    {
    }
}

/// <summary>
/// Its message states that the operation needs a matrix of dimension 3 by 1, a three-element column
/// vector.
/// </summary>
internal class InvalidVectorDimensionException : ApplicationException
{
    public InvalidVectorDimensionException()
        : base("Dimension of matrix must be [3 , 1] to do this operation !")
    {
    }
}

internal class SingularMatrixException : ApplicationException
{
    public SingularMatrixException()
        : base("Matrix is singular this operation cannot continue !")
    {
    }
}

#endregion
