/*
 * Returns the given actual payload size unchanged, without reading from the passed reader.
 */
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

internal class PlainPayloadReader : IReadableBitSource
{
	public override int GetPayloadSize(ExpGolombReader relogicatedArray, int actualPayloadSize)
	{
		return actualPayloadSize;
	}
}
