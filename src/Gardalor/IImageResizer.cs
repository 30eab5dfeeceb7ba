using System.Drawing;

namespace Gardalor
{
    /// <summary>Scales pictures for the analysts (IPluginAnalystToolSet.ImageResizer, ImageResizerProvider).</summary>
    public interface IImageResizer
    {
        /// <summary>The picture scaled to the given size (its time and pixel format kept).</summary>
        ImageData Resize(ImageData image, Size size, IppScaleQuality quality);

        /// <summary>The BGR picture source scaled into target (its size, its stride).</summary>
        void ScaleBgrV(IReferencedImage source, IReferencedImage target, IppScaleQuality quality);
    }
}
