/*
 * Declares a disposable database file that opens transactions, reports an open one, and shrinks,
 * giving freed bytes.
 */
using System;

internal interface IDatabaseFile : IDisposable
{
	ArchiveTransaction OpenTransaction(TransactionOptions options);

	bool IsTransactionOpen();

	void ShrinkFile(out long shrinkedBytes);
}
