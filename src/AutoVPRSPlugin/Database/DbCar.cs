using System;
using System.Collections.Generic;

namespace AutoVPRSPlugin.Database
{
    /// <summary>
    /// A car of the plate database (a row of CARS; GroupsIds is kept as a BLOB and in C_X_G).
    /// </summary>
    [Serializable]
    public class DbCar
    {
        public Guid Id;
        public long UserId;
        public string SourcePlateString = string.Empty;
        public string SourcePlateStringFormat = string.Empty;
        public string OwnerLastName = string.Empty;
        public string OwnerFirstName = string.Empty;
        public string OwnerPatronymic = string.Empty;
        public string CompanyName = string.Empty;
        public string Job = string.Empty;
        public string Phone = string.Empty;
        public string AdditionalInfo = string.Empty;
        public string CarVinCode = string.Empty;
        public string CarBrand = string.Empty;
        public string CarColor = string.Empty;
        public List<Guid> GroupsIds = new List<Guid>();

        /// <summary>The car's groups as the client's group cache holds them (ids it has not loaded are left out).</summary>
        public List<DBGroup> GetGroups()
        {
            var list = new List<DBGroup>();
            foreach (Guid groupId in GroupsIds)
            {
                DBGroup group = PlateRecognition.Common.Database.DbClient.GetGroup(groupId);
                if (group != null)
                    list.Add(group);
            }
            return list;
        }
    }
}
