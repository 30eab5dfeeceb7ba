/*
 * Wraps a SlimDX Direct3D9 texture taken from a COM pointer, using a width and height supplied by
 * the caller rather than read from the texture. It exposes the owning device through a
 * Direct3D9DeviceAdapter built from the texture's device pointer. Dispose releases only the
 * texture, and only once.
 */
using Gardalor.DirectView.Base;
using SlimDX.Direct3D9;
using System;

namespace Gardalor.DirectView.DirectD3D9
{
    public class DirectViewD3DTexture9Adapter : IDirectViewDeviceBuffer, IDirectViewDevice, IDirectViewResource, IDisposable
    {
        private Texture _texture;
        private readonly IDirectViewDevice _device;
        private readonly int _width;
        private readonly int _height;
        public IDirectViewDevice Device { get { return _device; } }
        public int Width { get { return _width; } }
        public int Height { get { return _height; } }
        public IntPtr NativePointer { get { return _texture.ComPointer; } }

        public DirectViewD3DTexture9Adapter(IntPtr texturePointer, int width, int height)
        {
            _width = width;
            _height = height;
            _texture = Texture.FromPointer(texturePointer);
            _device = new Direct3D9DeviceAdapter(_texture.Device.ComPointer);
        }

        public void Dispose()
        {
            if (_texture == null) return;
            _texture.Dispose();
            _texture = null;
        }
    }
}
