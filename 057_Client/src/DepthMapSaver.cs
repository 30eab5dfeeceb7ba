using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

/// <summary>
/// Saves a depth map the 3D counting analyst sent for debugging (24 bits a pixel) as a PNG picture.
/// </summary>
internal static class DepthMapSaver
{
    public static void Save(Gardalor.ImageData depthMap, string fileName)
    {
        using (var bitmap = new Bitmap(depthMap.Width, depthMap.Height, PixelFormat.Format24bppRgb))
        {
            var data = bitmap.LockBits(new Rectangle(0, 0, depthMap.Width, depthMap.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            var rowBytes = depthMap.Width * 3;
            var sourceStride = depthMap.Stride > 0 ? depthMap.Stride : rowBytes;
            for (int y = 0; y < depthMap.Height; y++)
                Marshal.Copy(depthMap.Data, y * sourceStride, data.Scan0 + y * data.Stride, rowBytes);
            bitmap.UnlockBits(data);
            bitmap.Save(fileName, ImageFormat.Png);
        }
    }
}
