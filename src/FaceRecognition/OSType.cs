/*
 * Operating system kinds, Windows or Linux; the default value is Windows.
 */
namespace FaceRecognition
{
	public enum OSType
	{
		Windows,
		Linux
	}
}
