/*
 * Two data carriers: a motion map with an X/Y offset and bounds, and an index item with start and
 * end indexes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Gardalor.Analysis;
using Gardalor.Analysis.ObjectIndexing;

public struct MotionRegionInfo
{
	/// <summary>
	/// MotionMap
	/// </summary>
	public MotionMap Map;

	public int OffsetX;

	public int OffsetY;

	public Rectangle Bounds;
}

public struct IndexedEntry
{
	public int StartIndex;
	public int EndIndex;
	public IndexItem Item;
}
