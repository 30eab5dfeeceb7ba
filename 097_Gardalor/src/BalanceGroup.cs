/*
 * Pairs a BalanceType mode with a list of DxvaSubscriber channels. The list is kept by reference,
 * so the caller's later changes show through Channels.
 */
using QuabeTec.DecodingServer.ClientSide.Dxva;

internal class BalanceGroup
{
	private readonly BalanceType _mode;

	private readonly System.Collections.Generic.List<DxvaSubscriber> _channels;

	public BalanceType Mode => _mode;

	public System.Collections.Generic.List<DxvaSubscriber> Channels => _channels;

	public BalanceGroup(BalanceType mode, System.Collections.Generic.List<DxvaSubscriber> channels)
	{
		_mode = mode;
		_channels = channels;
	}
}
