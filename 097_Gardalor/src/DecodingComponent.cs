using System.Threading;

/// <summary>
/// What every decoder has, whatever it decodes: whether it works on this machine, whether it must be initialized
/// before use, whether it is shared by the frames of several streams (then a frame takes it for the time of its
/// decoding: IsBusy, with BusyEvent for the frames that wait) and whether it has been closed.
/// </summary>
public abstract class DecodingComponent
{
	public volatile bool IsShared;

	public volatile bool IsBusy;

	public ManualResetEvent BusyEvent;

	/// <summary>
	/// Set by the owner that closes the decoder; frames are no longer decoded with it.
	/// </summary>
	public volatile bool IsClosed;

	public virtual bool IsSupported => false;

	public virtual bool NeedsInitialization => true;

	/// <summary>
	/// The decoder can put its output straight into the caller's frame buffer.
	/// </summary>
	public virtual bool SupportsDirectOutput => false;

	/// <summary>
	/// The decoder may be called again while a call is still running (it keeps no state between frames that a second
	/// call could spoil).
	/// </summary>
	public virtual bool IsReentrant => false;

	/// <summary>
	/// Drops what the decoder keeps from earlier frames; a decoder that keeps nothing has nothing to drop.
	/// </summary>
	public virtual void Reset()
	{
	}

	/// <summary>
	/// Frees what the decoder holds outside managed memory; a decoder that holds nothing there has nothing to free.
	/// </summary>
	public virtual void ReleaseDecoder()
	{
	}
}

/// <summary>
/// Settings a frame decoder is given by its owner; none are defined yet beyond the decoder's defaults.
/// </summary>
public class DecoderOptions
{
}
