/*
 * Turns an Orion company into an external group description, either plain or with a fixed color
 * string. The description uses the company's Id as text for its external id and the
 * synchronization id as text for its sync id.
 */
using System;
using Gardalor.ExternalSystemSync;

internal static class CompanyGroupExtensions
{
    public static ExternalGroupDescription ConvertToPersonGroup(this OrionWsdlService.TCompany company, Guid synchronizationId)
    {
        // Format "D" gives 32 hex digits in hyphen-separated groups, without braces.
        var idForSync = string.Format("{0:D}", synchronizationId);
        string idInExternalSys = company.Id.ToString();
        string name = company.Name;
        return new ExternalGroupDescription(idInExternalSys, name, false, idForSync);
    }

    public static ExternalGroupDescriptionWithColor ConvertToPersonGroupWithColor(this OrionWsdlService.TCompany company, Guid synchronizationId)
    {
        var idForSync = string.Format("{0:D}", synchronizationId);
        string idInExternalSys = company.Id.ToString();
        string name = company.Name;
        return new ExternalGroupDescriptionWithColor(idInExternalSys, name, false, idForSync, "FF123456");
    }
}
