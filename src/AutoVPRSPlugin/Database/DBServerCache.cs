using System.Collections.Generic;

namespace AutoVPRSPlugin.Database
{
    /// <summary>
    /// The catalogue as last read in full (DbClient's reloads): the cars and the groups, each list replaced whole.
    /// </summary>
    public static class DBServerCache
    {
        private static readonly object Lock = new object();
        private static List<DbCar> _persons = new List<DbCar>();
        private static List<DBGroup> _groups = new List<DBGroup>();

        public static void SetPersonsCache(List<DbCar> persons)
        {
            lock (Lock)
                _persons = new List<DbCar>(persons);
        }

        public static void SetGroupsCache(List<DBGroup> groups)
        {
            lock (Lock)
                _groups = new List<DBGroup>(groups);
        }
    }
}
