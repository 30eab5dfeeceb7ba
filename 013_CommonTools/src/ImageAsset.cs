/*
 * Stores image bytes, a size and a platform string from the constructor and returns them
 * unchanged; the byte array is kept as given, not copied.
 */
using System.Drawing;
using System.Drawing.Imaging;

// ReSharper disable once CheckNamespace
public class ImageAsset
{
    private readonly byte[] _jpegImage;
    private readonly string _platform;
    private readonly Size _size;

    public ImageAsset(byte[] jpegImage, Size size, string platform)
    {
        _jpegImage = jpegImage;
        _size = size;
        _platform = platform;
    }

    public byte[] ImageData
    {
        get { return _jpegImage; }
    }

    /// <summary>
    /// ImageName returns the platform string passed to the constructor.
    /// </summary>
    public string ImageName
    {
        get { return _platform; }
    }

    public Size ImageSize
    {
        get { return _size; }
    }
}
