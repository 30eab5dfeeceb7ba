/*
 * Result carrying a CarGroup array plus the base failure flags. A null array throws
 * ArgumentNullException, so an empty result needs an empty array, and ErrorMessage always stays
 * null.
 */
using System;
using PlateRecognition.Common;

namespace PlateRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class GetGroupsCommandResult : CarCommandResult
    {
        public readonly CarGroup[] Groups;

        public GetGroupsCommandResult(CarGroup[] groups, bool isCommandFail = false, bool isModuleLoadingFail = false) : base(isCommandFail, isModuleLoadingFail)
        {
            if (groups == null)
                throw new ArgumentNullException(nameof(groups));

            Groups = groups;
        }
    }
}
