/*
 * Plain data holder pairing a stream type with an enabled flag and a Mbps value.
 */
using Gardalor;

public class StreamStatus2
{
	public StreamTypes StreamType;
	public bool IsEnabled;
	public double Mbps;
}
