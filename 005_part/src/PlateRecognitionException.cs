using System;

/// <summary>
/// General exception for recognition errors, with the three standard constructors.
/// </summary>
internal class PlateRecognitionException : Exception
{
	public PlateRecognitionException()
	{
	}

	public PlateRecognitionException(string message)
		: base(message)
	{
	}

	public PlateRecognitionException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
