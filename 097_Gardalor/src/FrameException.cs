using Gardalor;

/// <summary>
/// A frame cannot be decoded or its decoded data cannot be had; the frame is marked as failed.
/// </summary>
public class FrameException : GardalorException
{
	public FrameException(string message) : base(message)
	{
	}
}
