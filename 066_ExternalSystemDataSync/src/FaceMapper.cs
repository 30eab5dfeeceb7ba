/*
 * Converts face records between the REST JSON objects and the person models in both directions.
 * The readers copy fields one to one, and the writer rebuilds the nested JSON group list from
 * plain ids.
 */
using ExternalSystemDataSync.Rest.JsonObjects;
using System.Linq;

internal static class FaceMapper
{
    public static ExternalPerson ToSummaryModel(ShortFaceDescription q)
    {
        return new ExternalPerson(
            q.Id,
            q.ExternalId,
            q.FirstName,
            q.Patronymic,
            q.SecondName,
            q.AdditionalInfo,
            q.ModificationTimeUtc,
            q.ExternaSyslId);
    }

    /// <summary>
    /// Flattens each nested GroupId to its Guid and copies the image strings into new lists. A null
    /// Groups or FaceImagesInBase64 makes Select or ToList throw ArgumentNullException.
    /// </summary>
    public static ExternalPersonWithGroups ToDetailModel(DetailedFaceDescription q)
    {
        return new ExternalPersonWithGroups(
            q.Id,
            q.ExternalId,
            q.FirstName,
            q.Patronymic,
            q.SecondName,
            q.AdditionalInfo,
            q.ModificationTimeUtc,
            q.ExternaSyslId,
            q.Groups.Select(groupId => groupId.Id).ToList(),
            q.FaceImagesInBase64.ToList());
    }

    /// <summary>
    /// Wraps each Guid of q.Groups in a new GroupId, undoing the flattening done in ToDetailModel.
    /// </summary>
    public static DetailedFaceDescription ToDetailDescription(ExternalPersonWithGroups q)
    {
        return new DetailedFaceDescription
        {
            Id = q.Id,
            ExternalId = q.ExternalKey,
            FirstName = q.FirstName,
            Patronymic = q.Patronymic,
            SecondName = q.SecondName,
            AdditionalInfo = q.AdditionalInfo,
            ModificationTimeUtc = q.ModifyDate,
            Groups = q.Groups.Select(groupId => new GroupId { Id = groupId }).ToList(),
            FaceImagesInBase64 = q.GroupNames.ToList(),
            ExternaSyslId = q.Code,
        };
    }
}
