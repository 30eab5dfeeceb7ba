/*
 * Checks whether a Guid is registered with an expected decoder descriptor.
 */
using System;
using QuabeTec.DecodingServer.Common.SharedMemory;

internal interface IDecoderRegistry
{
    bool IsRegistered(Guid id, DecoderDescriptor expectedEventType);
}
