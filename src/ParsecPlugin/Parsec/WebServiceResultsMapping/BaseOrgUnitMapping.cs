/*
 * Extension methods that map a Parsec org unit to an external group description. The unit's ID
 * becomes the external id, NAME becomes the name, and the synchronization GUID becomes the
 * external system id, with intercept left null. The color variant builds the same fields plus a
 * color.
 */
using Gardalor.ExternalSystemSync;
using ParsecService;

namespace ParsecPlugin.Parsec.WebServiceResultsMapping
{
    static class BaseOrgUnitMapping
    {
        public static ExternalGroupDescription ConvertToPersonGroup(this BaseOrgUnit company, System.Guid synchronizationId)
        {
            var externalId = company.ID.ToString();
            var name = company.NAME;
            var synchSourceID = synchronizationId.ToString();
            return new ExternalGroupDescription(externalId, name, intercept: null, externalSystemId: synchSourceID);
        }

        public static ExternalGroupDescriptionWithColor ConvertToPersonGroupWithColor(
            this BaseOrgUnit company, System.Guid synchronizationId)
        {
            var externalId = company.ID.ToString();
            var name = company.NAME;
            var synchSourceID = synchronizationId.ToString();
            // A fixed literal, so every group produced by this method gets the same color.
            var color = "FF123456";
            return new ExternalGroupDescriptionWithColor(externalId, name, intercept: null, externalSystemId: synchSourceID, color: color);
        }
    }
}
