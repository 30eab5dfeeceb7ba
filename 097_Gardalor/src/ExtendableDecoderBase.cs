using System;

///<summary>
/// Scaled decoder that can be extended.
/// </summary>
public abstract class ExtendableDecoderBase : DecoderBase
{
	private double _scaleX;
	private double _scaleY;

	///<summary>
	/// Horizontal scale.
	///</summary>
	public virtual double ScaleX
	{
		get
		{
			return _scaleX;
		}

		set
		{

			_scaleX = value;
		}
	}

	///<summary>
	/// Vertical scale.
	///</summary>
	public virtual double ScaleY
	{
		get
		{
			return _scaleY;
		}

		set
		{

			_scaleY = value;
		}
	}

	///<summary>
	/// Returns the decoder extension of the requested type.
	///</summary>
	/// <param name="extensionType"> Type of requested extension. </param>
	public virtual Gardalor.IDecoderExtension GetExtension(Type extensionType)
	{
		// The base offers no extensions, so callers must handle null. Derived decoders override
		// this to return one.
		return null;
	}
}
