/*
 * A session type that adds nothing to the base session's id and client id.
 */
using System;

internal class ClientSession : SessionBase
{
  public ClientSession(Guid id, Guid clientId) 
    : base(id, clientId)
  {
  }
}
