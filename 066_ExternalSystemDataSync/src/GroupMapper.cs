/*
 * Converts group records between the REST JSON objects and the item models, copying fields one to
 * one and passing Intercept through as a nullable flag.
 */
using ExternalSystemDataSync.Rest.JsonObjects;

internal static class GroupMapper
{
    public static ExternalItem ToSummaryModel(ShortGroupDescription q)
    {
        return new ExternalItem(
            q.Id,
            q.ExternalId,
            q.Name,
            q.Intercept,
            q.ModificationTimeUtc,
            q.ExternalSysId);
    }

    public static ColoredExternalItem ToDetailModel(DetailedGroupDescription q)
    {
        return new ColoredExternalItem(
            q.Id,
            q.ExternalId,
            q.Name,
            q.Intercept,
            q.ExternalSysId,
            q.ModificationTimeUtc,
            q.Color);
    }

    /// <summary>
    /// Builds the JSON object to send, taking ExternalKey into ExternalId, ModifyDate into
    /// ModificationTimeUtc and Code into ExternalSysId.
    /// </summary>
    public static DetailedGroupDescription ToDetailDescription(ColoredExternalItem q)
    {
        return new DetailedGroupDescription
        {
            Id = q.Id,
            ExternalId = q.ExternalKey,
            Name = q.Name,
            Intercept = q.Intercept,
            ModificationTimeUtc = q.ModifyDate,
            Color = q.Color,
            ExternalSysId = q.Code,
        };
    }
}
