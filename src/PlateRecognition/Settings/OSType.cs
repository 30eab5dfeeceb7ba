/*
 * Two operating system kinds: Windows is 0 and Linux is 1.
 */
namespace PlateRecognition.Settings
{
    public enum OSType
    {
        Windows,

        Linux,
    }
}
