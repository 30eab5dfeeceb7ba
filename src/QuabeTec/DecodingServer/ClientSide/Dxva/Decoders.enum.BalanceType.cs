/*
 * Balancing direction: none, CPU to GPU, or GPU to CPU.
 */
namespace QuabeTec.DecodingServer.ClientSide.Dxva
{
	internal enum BalanceType
	{
		None,
		CpuToGpu,
		GpuToCpu
	}
}
