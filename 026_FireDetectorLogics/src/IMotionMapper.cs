/// <summary>
/// Combines an image with five pixel samples into one resulting sample.
/// </summary>
public interface IMotionMapper
{
    #region Методы

    PixelSample Map(ImageBuffer image, PixelSample first, PixelSample second, PixelSample third, PixelSample fourth, PixelSample fifth);

    #endregion
} // end interface IMotionMapper.
