/*
 * Seven named states: record or group editing, searching, group inclusion/exclusion, adding
 * photos.
 */
namespace FaceRecognition.Client.FaceDatabase
{
    public enum FaceDatabaseState
    {
        EditingRecord,
        EditingGroups,
        Search,
        SearchInGroupMode,
        GroupExclusionMode,
        GroupInclusionMode,
        AddingPhotoToExistingRecord
    }
}
