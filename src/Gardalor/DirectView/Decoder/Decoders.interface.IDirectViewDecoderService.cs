/*
 * Decoder extension that returns a device buffer for a given viewport rectangle.
 */
using Gardalor.DirectView.Base;

using System.Windows;

namespace Gardalor.DirectView.Decoder
{
	public interface IDirectViewDecoderService : IDecoderExtension
	{
		IDirectViewDeviceBuffer QueryFrame(Int32Rect viewPortRect);
	}
}
