/*
 * Creates a StreamReader from a StreamSource.
 */
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using CommonTools;
using CommonTools.Threading;
using QuabeTec.DecodingServer.Common.SharedMemory;

internal interface IStreamReaderFactory
{
    StreamReader CreateStreamReader(StreamSource @frame);
}
