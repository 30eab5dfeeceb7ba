/*
 * Bundles a YUV descriptor payload with its index, source description and member items.
 */
using System;
using System.Collections.Generic;

public struct ObjectSnapshot
{
	public YuvDescriptor Payload;

	public int Index;

	public ObjectDescription Source;

	public System.Collections.Generic.List<IndexItem> Members;
}
