/*
 * Declares a disposable sync scope that reports expiry and accepts a last sync time, possibly
 * null.
 */
using System;

internal interface ISyncScope : IDisposable
{
	bool IsExpired { get; }

	void SetLastSyncTime(DateTime? time);
}
