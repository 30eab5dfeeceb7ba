/*
 * Declares a disposable opener whose single method hands out archive sessions.
 */
using System;

internal interface IArchiveOpener : IDisposable
{
    IArchiveSession OpenSession();
}
