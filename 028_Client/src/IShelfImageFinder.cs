using Gardalor.RealTimeFrameProviding;
using GUISDK;

/// <summary>
/// Фабрика для поиска фотографии полки в архиве Мэйнагера
/// </summary>
interface IShelfImageFinder
{
    /// <summary>
    /// When useArchive is true, the image is searched in the archive rather than taken from the
    /// current frame.
    /// </summary>
    ShelfImageResult FindShelfImage(ZonePolygon zone, bool useArchive);
}
