/*
 * Keeps in-memory maps of cars and groups keyed by Id, filled by sending get commands through
 * DatabaseCommandProcessor to one recognition channel. The ReInitialize methods replace a whole
 * map from such a query, while the Add and Remove methods change one entry locally and send
 * nothing to the engine. After a change, ReinitializeCache fetches all cars and all groups again
 * and hands them to DBServerCache, so that cache follows the engine's data rather than these maps.
 * Car and group maps use separate locks, so a car operation does not take the group lock and a
 * group operation does not take the car lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Core.Commands.Database;
using AutoVPRSPlugin.Database;

namespace PlateRecognition.Common.Database
{
    /// <summary>
    /// Process-wide cache of cars and groups. Each map is guarded by its own lock. Every change
    /// also refreshes DBServerCache from a full reload.
    /// </summary>
    public static class DbClient
    {
        #region static members

        /// <summary>
        /// Guarded by LockPerson; GroupsMap is guarded by LockGroups.
        /// </summary>
        private static readonly Dictionary<Guid, DbCar> CarsMap = new Dictionary<Guid, DbCar>();
        private static readonly Dictionary<Guid, DBGroup> GroupsMap = new Dictionary<Guid, DBGroup>();
        private static readonly object LockGroups = new object();
        private static readonly object LockPerson = new object();
        /// <summary>
        /// Written only by CarsReInitialize, and it keeps its last value when a reload fails or
        /// returns another result type.
        /// </summary>
        private static bool _carsMapCanBeExtended;
        #endregion static members

        public static bool CarsMapCanBeExtended
        {
            get { return _carsMapCanBeExtended; }
        }
        #region Public members

        public static bool GroupsReInitialize()
        {
            // Null from Process (no channels, or not exactly one answer) counts as failure and
            // leaves the current map untouched.
            var result = DatabaseCommandProcessor.Process(new GetGroupsCmd());
            if (result == null || !result.IsOk)
                return false;
            lock (LockGroups)
            {
                // The map is cleared before the type check, so an OK result of another type leaves
                // it empty while the method still returns true.
                GroupsMap.Clear();
                var res = result as GetGroupsCmdResult;
                if (res != null)
                {
                    // Dictionary.Add throws on a repeated Id, so a result listing the same group
                    // twice ends the reload with an exception after the map was cleared.
                    foreach (var gr in res.Groups)
                        GroupsMap.Add(gr.Id, gr);
                }
            }

            // Runs after the lock is released, unlike AddGroup and RemoveGroup, so readers of
            // GroupsMap are not held up by the two extra round trips.
            ReinitializeCache();

            return true;
        }

        public static bool CarsReInitialize(DbFilter filter = null, int offset = 0, int count = 0)
        {
            // With the defaults the query asks for every car; a filter or paging fills CarsMap
            // with only that subset.
            var result = DatabaseCommandProcessor.Process(new GetCarsCmd(filter, offset, count));
            if (result == null || !result.IsOk)
                return false;
            lock (LockPerson)
            {
                CarsMap.Clear();
                var res = result as GetCarsCmdResult;
                if (res != null)
                {
                    // Whether more cars exist than this query returned, as reported by the last
                    // reload.
                    _carsMapCanBeExtended = res.CanBeExteneded;
                    foreach (var person in res.Persons)
                        CarsMap.Add(person.Id, person);
                }
            }
            // Only an unfiltered, unpaged reload refreshes the server cache. A filtered load, as
            // done during export, leaves it alone.
            if (filter == null && offset == 0 && count == 0)
                ReinitializeCache();
            return true;
        }

        public static void AddCar(DbCar car)
        {
            lock (LockPerson)
            {
                // An existing entry with the same Id is kept, not replaced, so this cannot be used
                // to update a car.
                if (!CarsMap.ContainsKey(car.Id))
                {
                    CarsMap.Add(car.Id, car);
                }
                // The full reload runs inside the lock, so other map readers wait for the round
                // trips to the engine.
                ReinitializeCache();
            }
        }

        public static void RemoveCar(Guid id)
        {
            lock (LockPerson)
            {
                // Removing an Id that is not present changes nothing in the map, but the server
                // cache is still reloaded.
                CarsMap.Remove(id);
                ReinitializeCache();
            }
        }

        public static DbCar GetCar(Guid id)
        {
            DbCar res;
            // A missing Id leaves res at its default value, so callers must check what comes back.
            lock (LockPerson)
                CarsMap.TryGetValue(id, out res);
            return res;
        }

        public static DBGroup GetGroup(Guid id)
        {
            DBGroup result;
            lock (LockGroups)
                GroupsMap.TryGetValue(id, out result);
            return result;
        }

        /// <summary>
        /// Returns a copy, so callers can iterate it without holding the lock.
        /// </summary>
        public static List<DbCar> GetCars()
        {
            lock (LockPerson)
                return new List<DbCar>(CarsMap.Values.ToArray());
        }

        public static void AddGroup(DBGroup gr)
        {
            lock (LockGroups)
            {
                if (!GroupsMap.ContainsKey(gr.Id))
                {
                    GroupsMap.Add(gr.Id, gr);
                }
                // As in AddCar, the reload runs while LockGroups is held.
                ReinitializeCache();
            }
        }

        public static void RemoveGroup(DBGroup gr)
        {
            lock (LockGroups)
            {
                GroupsMap.Remove(gr.Id);
                ReinitializeCache();
            }
        }

        public static void RemoveGroup(Guid id)
        {
            lock (LockGroups)
            {
                GroupsMap.Remove(id);
                ReinitializeCache();
            }
        }

        public static List<DBGroup> GetGroups()
        {
            lock (LockGroups)
                return new List<DBGroup>(GroupsMap.Values.ToArray());
        }

        #endregion Public members

        #region static private members

        /// <summary>
        /// Sends two commands, each with its own round trip. A failed command leaves the matching
        /// server cache unchanged.
        /// </summary>
        private static void ReinitializeCache()
        {
            // Null, null, 0, 0 is the same unfiltered query as a default CarsReInitialize, so the
            // server cache always gets the full car list.
            var resultPersons = DatabaseCommandProcessor.Process(new GetCarsCmd(null, 0, 0));
            if (resultPersons != null && resultPersons.IsOk)
            {
                var res = new List<DbCar>();
                var resPers = resultPersons as GetCarsCmdResult;
                // An OK result of another type still replaces the server cache, with an empty
                // list.
                if (resPers != null)
                {
                    res.AddRange(resPers.Persons);
                }
                DBServerCache.SetPersonsCache(res);
            }

            var resultGroups = DatabaseCommandProcessor.Process(new GetGroupsCmd());
            if (resultGroups != null && resultGroups.IsOk)
            {
                var res = new List<DBGroup>();
                var resLoc = resultGroups as GetGroupsCmdResult;
                if (resLoc != null)
                {
                    res.AddRange(resLoc.Groups);
                }
                DBServerCache.SetGroupsCache(res);
            }
        }

        #endregion static private members
    }
}
