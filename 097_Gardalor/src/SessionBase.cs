/*
 * Base class for sessions, holding the session id and the client id.
 */
using System;

public abstract class SessionBase
{
  public Guid Id { get; }
  public Guid ClientId { get; }

  protected SessionBase(Guid id, Guid clientId)
  {
    Id = id;
    ClientId = clientId;
  }
}
