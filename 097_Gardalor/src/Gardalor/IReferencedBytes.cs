namespace Gardalor
{
	/// <summary>
	/// A referenced window of a managed byte array: the bytes Buffer[Offset] .. Buffer[Offset + Length - 1].
	/// </summary>
	public interface IReferencedBytes : IReferencedData
	{
		byte[] Buffer { get; }

		int Offset { get; }

		int Length { get; }

		/// <summary>
		/// The byte at index of the window (Buffer[Offset + index]).
		/// </summary>
		byte this[int index] { get; }
	}
}
