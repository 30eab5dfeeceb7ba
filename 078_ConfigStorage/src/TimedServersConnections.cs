/*
 * Records, per server Guid, the UTC time of that server's last request, with every access
 * serialised on one lock object. Setting a time overwrites an earlier one, and removing an unknown
 * id does nothing. The snapshot passes the dictionary and the current UTC time to
 * TimedServersConnectionsInfo under the lock.
 */
using System;
using System.Collections.Generic;

internal class TimedServersConnections
{
   private readonly object _syncObject;
   private readonly Dictionary<Guid, DateTime> _guidTimeDictionary;

   public TimedServersConnections()
   {
      _syncObject = new object();
      _guidTimeDictionary = new Dictionary<Guid, DateTime>();
   }

   public Gardalor.ConfigProviding.TimedServersConnectionsInfo CreateTimedServersConnectionsInfo()
   {
      lock (_syncObject)
      {
         return new Gardalor.ConfigProviding.TimedServersConnectionsInfo(_guidTimeDictionary, DateTime.UtcNow);
      }
   }

   public void SetConnectionTime(Guid serverId, DateTime lastRequestTimeUtc)
   {
      lock (_syncObject)
      {
         _guidTimeDictionary[serverId] = lastRequestTimeUtc;
      }
   }

   public void RemoveConnection(Guid serverId)
   {
      lock (_syncObject)
      {
         _guidTimeDictionary.Remove(serverId);
      }
   }

   public void ClearConnections()
   {
      lock (_syncObject)
      {
         _guidTimeDictionary.Clear();
      }
   }
}
