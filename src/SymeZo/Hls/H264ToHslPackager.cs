using System;

using Gardalor.RealTimeFrameProviding;
using SymeZo.Hls.FFmpeg;
using SymeZo.Hls.Utils;
using Gardalor;

namespace SymeZo.Hls
{
    /// <summary>
    /// Wraps the muxer and its custom I/O. The I/O receives finished segments and passes them to
    /// the result receiver.
    /// </summary>
    class H264ToHslPackager : IDisposable
    {
        private readonly CustomIoFabric _customIoFabric;

        private readonly CustomMuxer _customMuxer;

        private bool _disposed;


        public H264ToHslPackager(HlsPackingOptions hlsPackingOptions, IHlsResult hlsReceiver, HlsTimeStampStorage hlsTimeStampStorage)
        {
            _customIoFabric = new CustomIoFabric(hlsReceiver, hlsPackingOptions.PlayListName, hlsTimeStampStorage);
            _customMuxer = new CustomMuxer(_customIoFabric, hlsTimeStampStorage, hlsPackingOptions);
        }

        public void WriteFrame(RawFrameWrapper frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }

            // This repeats the writer's type check so the packager also rejects bad frames when
            // used directly.
            if (frame.IsVideoFrame() && !frame.IsH264 || frame.IsSoundFrame && frame.EncodingFormat != FrameEncodingFormats.AAC)
            {
                throw new HlsException("Wrong frame type came in HLS Packager.");
            }

            _customMuxer.WriteFrame(frame);
        }

        public void Dispose()
        {
            Dispose(true);
            // Use SupressFinalize in case a subclass
            // of this type implements a finalizer.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this._disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // The muxer is disposed before the I/O fabric it writes into.
                    _customMuxer.Dispose();
                    _customIoFabric.Dispose();
                }

                // Note disposing has been done.
                _disposed = true;
            }
        }

        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
		~H264ToHslPackager()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }
    }
}
