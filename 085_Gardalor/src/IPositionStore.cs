/*
 * Keeps a long position per GUID and flushes the stored positions.
 */
using Gardalor.Archiving;
using Gardalor.Config;
using System;

internal interface IPositionStore
{
	long GetPosition(Guid id);

	void SetPosition(Guid id, long position);

	void Flush();
}
