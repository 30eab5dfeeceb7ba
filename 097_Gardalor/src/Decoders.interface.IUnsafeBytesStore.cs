/*
 * Stores unmanaged byte buffers by BufferKey, reports a buffer size per key, and exposes video
 * conversion parameters.
 */
using System;

using Gardalor;

internal interface IUnsafeBytesStore : IDisposable
{
	int GetBufferSize(BufferKey key);

	void StoreBuffer(BufferKey key, IUnsafeBytes bytes);

	Gardalor.DecodingSystem.VideoConvertorParameters ConvertionParameters { get; }
}
