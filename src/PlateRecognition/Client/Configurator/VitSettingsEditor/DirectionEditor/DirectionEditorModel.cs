/*
 * Keeps one WriteableBitmap and copies each incoming frame into it. It recreates the bitmap only
 * when the frame size changes, so frames of the same size all return the same instance.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor.DirectionEditor
{
    class DirectionEditorModel
    {
        private WriteableBitmap _wBmp;

        public WriteableBitmap OnNewFrameCame(int width, int height, int offset, int stride, byte[] pixels, int bpp)
        {
            if (_wBmp == null || _wBmp.Width != width || _wBmp.Height != height)
                _wBmp = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr24, null);

            _wBmp.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);

            return _wBmp;
        }
    }
}
