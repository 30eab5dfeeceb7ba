/*
 * Factory contract that builds a request context from a session and a request string, and builds a
 * packet reader that takes such a context together with event parameters.
 */
using System.Collections.ObjectModel;
using Gardalor;
using Gardalor.Config;

internal interface ISessionFactory
{
    RequestContext CreateRequestContext(IEventSession session, string request, IBytesMemoryManager memoryManager);
    IPacketReader CreatePacketReader(IEventSession session, RequestContext context, ReadOnlyCollection<EventParameter> parameters, IBytesMemoryManager memoryManager);
}
