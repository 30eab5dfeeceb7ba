/*
 * Immutable record pairing a ClusterPixels target with an index and a timestamp, all set once.
 */
using System;

using System.Windows;

namespace Alrelin.ZalraRo.ClusterTracking {	
	class TimedSample {
		public readonly ClusterPixels Target;
		public readonly int Index;
		public readonly DateTime Timestamp;
		public TimedSample(ClusterPixels a, int b, DateTime c) {
			Timestamp = c;
			Index = b;
			Target = a;
		}
	}	
}
