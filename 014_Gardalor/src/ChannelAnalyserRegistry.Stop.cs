/// <summary>
/// The registry's first steps of the server's shutdown: every analyser is asked to stop taking frames (its thread is
/// told to end, without waiting) and to stop analysing, so it sends no more events; SetChannelLimit then waits for the
/// threads.
/// </summary>
partial class ChannelAnalyserRegistry
{
	public void StopReceiving() {
		lock (_syncRoot) {
			foreach (var item in GetAllAnalysers()) {
				item.Release();
			}
		}
	}

	public void StopSending() {
		lock (_syncRoot) {
			foreach (var item in GetAllAnalysers()) {
				item.Halt();
			}
		}
	}
}
