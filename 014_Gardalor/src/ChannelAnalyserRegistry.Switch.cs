/// <summary>
/// The registry's analysis switch: SetAnalysersEnabled sets it, and each analyser made after
/// takes its value.
/// </summary>
partial class ChannelAnalyserRegistry
{
	private volatile bool _analysisEnabled = true;
}
