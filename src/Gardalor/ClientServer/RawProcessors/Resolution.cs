/*
 * Serializable width and height pair, used for the stream resolution in the camera capabilities
 * reply.
 */
using System;

namespace Gardalor.ClientServer.RawProcessors
{
    [Serializable]
    public class Resolution
    {
        public Resolution()
        {
        }

        public Resolution(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width;
        public int Height;
    }
}
