/*
 * A disposable, referenced session that exposes a MessageBuffer and a Skip call returning a
 * session.
 */
using System;
using Gardalor;

internal interface IDecodingSession : IDisposable, IReferencedData
{
    MessageBuffer GetMetadata();

    IDecodingSession Skip(Int32 p0);
}
