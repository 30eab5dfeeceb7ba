/*
 * Disposable session contract: an IsOpen flag, TryOpen returning a success bool, and Close.
 */
using System;

public interface ISession : IDisposable
{
	bool IsOpen { get; }

	bool TryOpen();

	void Close();
}
