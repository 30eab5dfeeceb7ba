/*
 * A session that also carries the decoding channel it uses.
 */
using System;

internal class DecodingSession : SessionBase
{
  public DecodingChannel Channel { get; }

  public DecodingSession(Guid id, Guid clientId, DecodingChannel channel) 
    :  base(id, clientId)
  {
    Channel = channel;
  }
}
