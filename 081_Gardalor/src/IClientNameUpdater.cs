/*
 * Updates the name of the client identified by the given Guid.
 */
using System;

internal interface IClientNameUpdater
{
  void UpdateClientName(Guid clientId, string clientName);
}
