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
        /// <summary>The period the event window shows (set by its presets).</summary>
        public DateTime StartTime;
        public DateTime EndTime;
    }
}
