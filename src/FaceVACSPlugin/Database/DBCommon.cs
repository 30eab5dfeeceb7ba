/*
 * Holds the client and server caches and the serializable command and result types sent to the
 * face-recognition server channels. DBCommandProcessor.Process sends a DBCommand to one channel of
 * the plugin, picked at random. After a successful person or group change, it sends a reload
 * command to every other channel so their caches can be refreshed. DBClientCache holds portraits
 * keyed by id. DBServerCache holds group and person maps that the Set methods replace whole and
 * the Update overloads patch or prune. Each cache locks its own dictionary around every access, so
 * it can be used from several threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cognitec.FRsdk;
using System.ComponentModel;//for DBFilter
using Common;
using Gardalor.Archiving;

namespace FaceVACSPlugin.Database
{
    /// <summary>
    /// Thread-shared portrait cache keyed by person id, capped at maxSize entries.
    /// </summary>
    public static class DBClientCache 
    {
        /// <summary>
        /// Also serves as the lock object for every method of this class.
        /// </summary>
        static Dictionary<Guid, DB24BitImageCompressed> portraits = new Dictionary<Guid, DB24BitImageCompressed>();
        private const int maxSize = 5000;
        /// <summary>
        /// Adds a portrait unless its id is already cached. When the cache is full it first evicts
        /// one entry, so a full cache loses an entry even when the id was already present.
        /// </summary>
        public static void AddPortrait(Guid id, DB24BitImageCompressed img) 
        {
            lock (portraits) 
            {
                // Uses == rather than >=, because Add below is the only way in and it grows the
                // count by at most one per call.
                if (portraits.Count == maxSize) 
                {
                    // Evicts whatever key the dictionary enumerates first. Dictionary does not
                    // promise this is the oldest entry.
                    Guid first = portraits.Keys.ElementAt(0);
                    portraits.Remove(first);
                }

                // A second add for the same id keeps the first image and does not replace it.
                if (!portraits.ContainsKey(id))
                {
                    portraits.Add(id, img);
                }
            }
        }
        /// <summary>
        /// Returns null when the id is not cached, because TryGetValue leaves val at its default.
        /// </summary>
        public static DB24BitImageCompressed GetPortrait(Guid id) 
        {
            DB24BitImageCompressed img = null;
            lock(portraits)
            {
                DB24BitImageCompressed val;
                portraits.TryGetValue(id, out val);
                img = val;
            }
            return img;
        }

        /// <summary>
        /// Ids that are not cached are ignored, since Dictionary.Remove just returns false for
        /// them.
        /// </summary>
        public static void RemovePortraits(List<Guid> ids)
        {
            lock (portraits) 
            {
                foreach (Guid id in ids) 
                {
                    portraits.Remove(id);
                }
            }
        }
    }
    /// <summary>
    /// Stores several used by VACS server objects
    /// </summary>
    public static class DBServerCache
    {
        public static Guid LastDBCommandId;

        /// <summary>
        /// Each map is also its own lock object, so group and person operations do not block each
        /// other.
        /// </summary>
        static Dictionary<Guid, DBGroup> groupsMap = new Dictionary<Guid, DBGroup>();
        static Dictionary<Guid, DBPerson> personsMap = new Dictionary<Guid, DBPerson>();

        /// <summary>
        /// Upserts each group by Id: existing entries are overwritten and new ones are added.
        /// Groups not in the list stay untouched.
        /// </summary>
        public static void UpdateGroupsCache(List<DBGroup> groups)
        {
            lock (groupsMap)
            {
                foreach (DBGroup group in groups)
                {
                    if (groupsMap.ContainsKey(group.Id))
                    {
                        groupsMap[group.Id] = group;
                    }
                    else
                    {
                        groupsMap.Add(group.Id, group);
                    }
                }
            }
        }

        /// <summary>
        /// The Guid overload removes the given group ids, and unknown ids are ignored.
        /// </summary>
        public static void UpdateGroupsCache(List<Guid> ids)
        {
            lock (groupsMap)
            {
                foreach (Guid id in ids)
                {
                    groupsMap.Remove(id);
                }
            }
        }

        /// <summary>
        /// Upserts persons like UpdateGroupsCache. It first sets FacePatterns to null on each
        /// passed object, so the caller's own instances lose their patterns too.
        /// </summary>
        public static void UpdatePersonsCache(List<DBPerson> persons)
        {
            lock (personsMap)
            {
                foreach (DBPerson person in persons)
                {
                    person.FacePatterns = null;
                    if (personsMap.ContainsKey(person.Id))
                    {
                        personsMap[person.Id] = person;
                    }
                    else
                    {
                        personsMap.Add(person.Id, person);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the given person ids, and unknown ids are ignored.
        /// </summary>
        public static void UpdatePersonsCache(List<Guid> ids)
        {
            lock (personsMap)
            {
                foreach (Guid id in ids)
                {
                    personsMap.Remove(id);
                }
            }
        }

        /// <summary>
        /// Replaces the whole group map. Dictionary.Add throws on a duplicate Id, and because Clear
        /// has already run, the map is then left holding only the groups added before the
        /// duplicate.
        /// </summary>
        public static void SetGroupsCache(List<DBGroup> groups)
        {
            lock (groupsMap)
            {
                groupsMap.Clear();
                foreach (DBGroup group in groups)
                {
                    groupsMap.Add(group.Id, group);
                }
            }
        }

        /// <summary>
        /// Replaces the whole person map with the same duplicate behaviour as SetGroupsCache.
        /// Unlike UpdatePersonsCache, it keeps each person's FacePatterns.
        /// </summary>
        public static void SetPersonsCache(List<DBPerson> persons)
        {
            lock (personsMap)
            {
                personsMap.Clear();
                foreach (DBPerson person in persons)
                {
                    personsMap.Add(person.Id, person);
                }
            }
        }

        public static DBPerson GetPerson(Guid id)
        {
            lock (personsMap)
            {
                DBPerson val;
                if (!personsMap.TryGetValue(id, out val))
                    return null;
                return val;
            }
        }

        /// <summary>
        /// Returns persons in the order of ids, skipping ids not in the map. The result can
        /// therefore be shorter than ids, or empty.
        /// </summary>
        public static List<DBPerson> GetPersons(List<Guid> ids)
        {
            lock (personsMap)
            {
                List<DBPerson> persons = new List<DBPerson>();
                DBPerson p;
                foreach (Guid id in ids)
                {
                    if (personsMap.TryGetValue(id, out p))
                    {
                        persons.Add(p);
                    }
                }
                return persons;
            }
        }

        /// <summary>
        /// Works like GetPersons over the group map: the order follows ids and unknown ids are
        /// skipped.
        /// </summary>
        public static List<DBGroup> GetGroups(List<Guid> ids)
        {
            lock (groupsMap)
            {
                List<DBGroup> groups = new List<DBGroup>();
                foreach (Guid id in ids)
                {
                    DBGroup group;
                    if (groupsMap.TryGetValue(id, out group))
                    {
                        groups.Add(group);
                    }
                }
                return groups;
            }
        }
    }

    /// <summary>
    /// Routes database commands through the host to the plugin's channels.
    /// </summary>
    public static class DBCommandProcessor 
    {
        /// <summary>
        /// System.Random is not thread-safe, so Process calls Next only while holding a lock on
        /// this instance.
        /// </summary>
        public static Random randomChannelNum = new Random();

        /// <summary>
        /// Returns null when the plugin has no channels, or when the host returns anything other
        /// than exactly one answer. Otherwise it returns the answer cast to DBCommandResult, which
        /// is null if the answer is of another type. Example: with 3 channels and channelNum 1, the
        /// command runs on channel 1, and on success channels 0 and 2 get the reload command.
        /// </summary>
        public static DBCommandResult Process(DBCommand cmd)
        {
            // The FaceVACSRecognition type's GUID identifies this plugin's channels both when
            // listing them and when sending commands.
            Guid guid = typeof(FaceVACSRecognition).GUID;
            var hts = Common.HostToolSet;
            // выбираю случайным образом канал из имеющихся, чтобы не идти на запрос всех имеющихся каналов. 
            // таким образом добиваюсь размазывания нагрузки на сервер базы данных
            List<RawChannelInfo> channels = hts.ArchiveEventsReader.GetChannels(guid);
            if (channels.Count == 0) return null;
            int channelNum;
            lock (randomChannelNum) { channelNum = channels.Count > 0 ? randomChannelNum.Next(channels.Count) : 0; }
            List<Guid> chIds = new List<Guid>();
            chIds.Add(channels[channelNum].Id);
            Dictionary<Guid, object> ans = hts.SendChannelsCommand(guid, chIds, cmd);
            if (ans.Count != 1) return null;
            DBCommandResult res = ans.Values.ElementAt(0) as DBCommandResult;
            // Only these six mutating command types trigger cache reloads on the other channels.
            // Get commands never do.
            bool isPersonCmd = (cmd is AddPersonsCmd) || (cmd is UpdatePersonsCmd) || (cmd is RemovePersonsCmd);
            bool isGroupCmd = (cmd is AddGroupsCmd) || (cmd is RemoveGroupsCmd) || (cmd is UpdateGroupsCmd);

            if (isPersonCmd || isGroupCmd)
            {
                // Reloads are sent only after the chosen channel has reported success.
                if (res != null && res.IsOK)
                {
                    chIds.Clear();
                    for (int i = 0, k = channels.Count; i < k; i++)
                    {
                        if (i != channelNum)
                        {
                            chIds.Add(channels[i].Id);    // это для выполнения на серверах, не на которых в данный момент производтся сама операция
                        }
                    }
                    // сообщаю кэширующим внутри пула серверам чтобы они сбросили или обновили свои кэши.
                    if (chIds.Count > 0)    // ну если конечно есть эти сервера.
                    {
                        // The reload commands carry the original command's Id rather than a new
                        // one. A command that is both a person and a group command is impossible,
                        // so at most one of these two sends runs.
                        if (isPersonCmd) hts.SendChannelsCommand(guid, chIds, new ReloadPersonsCacheCmd(cmd.Id));
                        if (isGroupCmd) hts.SendChannelsCommand(guid, chIds, new ReloadGroupsCacheCmd(cmd.Id));
                    }
                }
            }

            return res;
        }
    }

    #region DB Commands
    /// <summary>
    /// Base class for all commands. Each instance gets a fresh Guid as its Id when it is
    /// constructed.
    /// </summary>
    [Serializable]
    public abstract class DBCommand
    {
        public Guid Id;
        public DBCommand()
        {
            Id = Guid.NewGuid();
        }
    }

    /// <summary>
    /// Sent by Process to the other channels after a successful person command, reusing that
    /// command's Id.
    /// </summary>
    [Serializable]
    public class ReloadPersonsCacheCmd : DBCommand
    {
        /// <summary>
        /// The base constructor runs first and assigns a new Guid, which this line then overwrites
        /// with the given id.
        /// </summary>
        public ReloadPersonsCacheCmd(Guid id)
        {
            this.Id = id;
        }
    }

    /// <summary>
    /// Group counterpart of ReloadPersonsCacheCmd, sent after a successful group command.
    /// </summary>
    [Serializable]
    public class ReloadGroupsCacheCmd : DBCommand
    {
        public ReloadGroupsCacheCmd(Guid id)
        {
            this.Id = id;
        }
    }

    [Serializable]
    public class AddGroupsCmd : DBCommand
    {
        public List<DBGroup> Groups;
        public AddGroupsCmd(List<DBGroup> groups)
        {
            this.Groups = groups;
        }
    }
    [Serializable]
    public class RemoveGroupsCmd : DBCommand
    {
        public List<Guid> Groups;

        public RemoveGroupsCmd(List<Guid> groups)
        {
            this.Groups = groups;
        }
    }
    [Serializable]
    public class UpdateGroupsCmd : DBCommand
    {
        public List<DBGroup> Groups;

        public UpdateGroupsCmd(List<DBGroup> groups)
        {
            this.Groups = groups;
        }
    }
    /// <summary>
    /// Has no fields. The channel's answer is expected as a GetGroupsCmdResult, which
    /// DBClient.GroupsReInitialize casts to.
    /// </summary>
    [Serializable]
    public class GetGroupsCmd : DBCommand
    {
    }
    [Serializable]
    public class AddPersonsCmd : DBCommand
    {
        public List<DBPerson> Persons;

        public AddPersonsCmd(List<DBPerson> persons)
        {
            this.Persons = persons;
        }
    }
    [Serializable]
    public class UpdatePersonsCmd : DBCommand
    {
        public List<DBPerson> Persons;

        public UpdatePersonsCmd(List<DBPerson> persons)
        {
            this.Persons = persons;
        }
    }
    /// <summary>
    /// Requests one page of persons matching Filter, starting at Offset and returning up to Count
    /// entries.
    /// </summary>
    [Serializable]
    public class GetPersonsCmd : DBCommand
    {
        public DBFilter Filter;

        public int Offset;
        public int Count;

        /// <summary>
        /// The loadPatterns argument is not stored on the command.
        /// </summary>
        public GetPersonsCmd(DBFilter filter, int offset, int count, bool loadPatterns)
        {
            this.Filter = filter;

            this.Offset = offset;
            this.Count = count;
        }
    }


    [Serializable]
    public class RemovePersonsCmd : DBCommand
    {
        public List<Guid> PersonIds;

        public RemovePersonsCmd(List<Guid> ids)
        {
            this.PersonIds = ids;
        }
    }
    /// <summary>
    /// Lists the person ids whose portraits are requested.
    /// </summary>
    [Serializable]
    public class GetPortraitsCmd : DBCommand
    {
        public List<Guid> PersonIds;

        /// <summary>
        /// Single-id overload, which wraps the id in a new one-element list.
        /// </summary>
        public GetPortraitsCmd(Guid id)
        {
            this.PersonIds = new List<Guid>();
            this.PersonIds.Add(id);
        }
        public GetPortraitsCmd(List<Guid> ids)
        {
            this.PersonIds = ids;
        }
    }

    /// <summary>
    /// Base result type. A null result or IsOK false means Process callers treat the command as
    /// failed.
    /// </summary>
    [Serializable]
    public class DBCommandResult
    {
        public bool IsOK;
        public DBCommandResult(bool isOK)
        {
            this.IsOK = isOK;
        }
    }

    [Serializable]
    public class GetGroupsCmdResult : DBCommandResult 
    {
        public List<DBGroup> Groups;
        /// <summary>
        /// Always constructed with IsOK true.
        /// </summary>
        public GetGroupsCmdResult(List<DBGroup> groups) : base(true)
        {
            this.Groups = groups;
        }
    }

    [Serializable]
    public class PersonsCmdResult : DBCommandResult 
    {
        public bool IsPatternBuilt;
        public PersonsCmdResult(bool isOK, bool isPatternBuilt) : base(isOK)
        {
            this.IsPatternBuilt = isPatternBuilt;
        }
    }

    [Serializable]
    public class GetPersonsCmdResult : DBCommandResult 
    {   
        public List<DBPerson> Persons;
        /// <summary>
        /// Copied into DBClient.PersonsMapCanBeExtended by PersonsReInitialize.
        /// </summary>
        public bool CanBeExteneded;

        public GetPersonsCmdResult(List<DBPerson> persons, bool canBeExteneded)
            : base(true)
        {
            this.Persons = persons;
            this.CanBeExteneded = canBeExteneded;
        }        
    }

    /// <summary>
    /// Portraits keyed by person id, returned for a GetPortraitsCmd.
    /// </summary>
    [Serializable]
    public class GetPortraitsResult : DBCommandResult
    {
        public Dictionary<Guid, DB24BitImageCompressed> Portraits;

        public GetPortraitsResult(Dictionary<Guid, DB24BitImageCompressed> portraits)
            : base(true)
        {
            Portraits = portraits;
        }
    }
    #endregion    
}
