namespace Gardalor.DecodingProviding
{
	/// <summary>
	/// A decoding client's source of one subscriber's decoded frames of type TFrame (DecodedVideoDistributor), as the
	/// client's distributor factories hand it out; they use nothing of it beyond the type.
	/// </summary>
	public interface IDecodedVideoDistributor<TFrame>
	{
	}
}
