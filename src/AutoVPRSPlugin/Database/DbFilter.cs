using System;
using System.Collections.Generic;

namespace AutoVPRSPlugin.Database
{
    /// <summary>
    /// What a search of the plate database's cars matches: each non-empty field by substring, Id exactly, any of Groups.
    /// </summary>
    [Serializable]
    public class DbFilter
    {
        public Guid Id;
        public string PlateString;
        public string LastName;
        public string FirstName;
        public string Patronymic;
        public string AdditionalInfo;
        public string CarVinCode;
        public string CarBrand;
        public string CarColor;
        public List<Guid> Groups = new List<Guid>();
        /// <summary>The client's archive filters: the channels and directions (1 in, -1 out, 0 unknown) shown, none: all.</summary>
        public List<Guid> Channels = new List<Guid>();
        public List<int> Directions = new List<int>();
        /// <summary>The archive and export windows search StartTime..EndTime only while this is set.</summary>
        public bool UseTimeFilter;
        /// <summary>The period the event window shows (set by its presets).</summary>
        public DateTime StartTime;
        public DateTime EndTime;
    }
}
