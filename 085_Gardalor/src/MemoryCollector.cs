/*
 * Forces an immediate full garbage collection covering all three generations.
 */
using System;

static class MemoryCollector
{
	public static void Collect()
	{
		GC.Collect(2, GCCollectionMode.Forced);
	}
}
