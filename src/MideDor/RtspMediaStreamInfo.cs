/*
 * Stream info that treats every video and audio description as supported.
 */
namespace MideDor
{
	internal class RtspMediaStreamInfo : RtspMediaStreamInfoBase
	{
		/// <inheritdoc />
		protected override bool IsVideoSupported(string description)
		{
			return true;
		}

		/// <inheritdoc />
		public override bool IsAudioSupported(string description)
		{
			return true;
		}

		/// <summary>
		/// The patterns find SDP m=video and m=audio lines, allowing an optional whitespace
		/// character on each side of the equals sign.
		/// </summary>
		public RtspMediaStreamInfo() : base("m\\s?=\\s?video", "m\\s?=\\s?audio")
		{ }
	}
}
