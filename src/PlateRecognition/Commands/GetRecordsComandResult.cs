/*
 * Result carrying a CarRecord array plus the base failure flags. A null array throws
 * ArgumentNullException, so an empty result needs an empty array, and ErrorMessage always stays
 * null.
 */
using System;
using PlateRecognition.Common;

namespace PlateRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class GetRecordsComandResult : CarCommandResult
    {
        public readonly CarRecord[] Records;

        public GetRecordsComandResult(CarRecord[] records, bool isCommandFail = false, bool isModuleLoadingFail = false) : base(isCommandFail, isModuleLoadingFail)
        {
            if (records == null)
                throw new ArgumentNullException(nameof(records));

            Records = records;
        }
    }
}
