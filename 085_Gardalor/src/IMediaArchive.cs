/*
 * Disposable contract that opens a search session for a channel at a speed.
 */
using System;

interface IMediaArchive : IDisposable
{
	ISearchSession OpenSession(int channel, double speed);
}
