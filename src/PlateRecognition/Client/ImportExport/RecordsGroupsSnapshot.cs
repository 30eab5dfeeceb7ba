/*
 * Carries the result of parsing an import file: the groups that must be created in the cache and
 * the records that were read, both lists just as they were passed in.
 */
using System.Collections.Generic;
using PlateRecognition.Common;

namespace PlateRecognition.Client.ImportExport
{
    class RecordsGroupsSnapshot
    {
        public RecordsGroupsSnapshot(List<CarGroup> groups, List<CarRecord> records)
        {
            Groups = groups;
            Records = records;
        }


        public List<CarGroup> Groups { get; }

        public List<CarRecord> Records { get; }
    }
}
