/*
 * Converts between a WPF Color and one packed 32-bit ARGB integer, with alpha in the top byte.
 */
using System.Windows.Media;

static partial class ColorConverter
{
	public static Color ToColor(int argb)
	{
		return Color.FromArgb((byte)(argb >> 24), (byte)((argb >> 16) & 255), (byte)((argb >> 8) & 255), (byte)(argb & 255));
	}

	public static int ToArgb(Color color)
	{
		// An alpha of 128 or more makes the packed integer negative.
		return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
	}
}
