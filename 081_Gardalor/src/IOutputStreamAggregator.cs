/*
 * Declares disposable event sessions, which create write streams for a channel name and turn a
 * written stream plus event parameters into a packet reader, and their factory.
 */
using System;
using System.Collections.ObjectModel;
using Gardalor;
using Common.Service;

interface IEventSession : IDisposable
{
    IWriteStream CreateStreamToWrite(string channelName, IBytesMemoryManager memoryManager);
    IPacketReader ProcessRequest(IWriteStream aggregateBits, ReadOnlyCollection<EventParameter> parameters, IBytesMemoryManager memoryManager);

}

interface IEventSessionFactory : IDisposable
{
    IEventSession CreateSession();
}
