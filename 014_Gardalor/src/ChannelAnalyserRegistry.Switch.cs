/// <summary>
/// The registry's analysis switch: SetAnalysersEnabled sets it, and each analyser made after
/// takes its value.
/// </summary>
partial class ChannelAnalyserRegistry
{
	private volatile bool _GRrlz6z6DT9e9il1uNiuJszrRgf = true;
}
