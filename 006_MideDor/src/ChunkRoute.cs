/*
 * Pairs one tag byte with the callback that receives chunks carrying it.
 */
using System;

public class ChunkRoute
{
	public Action<byte[]> Callback;

	public byte Tag;

	public ChunkRoute(Action<byte[]> callback, byte tag)
	{
		Callback = callback;
		Tag = tag;
	}
}
