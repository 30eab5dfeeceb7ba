/*
 * Extension methods that turn an Orion company record into an external group description for
 * person sync, with or without a color. Both use the company id's string form as the group key and
 * the company name as its title.
 */
using System;
using Gardalor.ExternalSystemSync;
using OrionWsdlService;

namespace OrionPlugin.FaceSync
{
    internal static class OrionExtensions
    {
        public static ExternalGroupDescription ConvertToPersonGroup(this OrionWsdlService.TCompany company, Guid synchronizationId)
        {
            // Format D gives the hyphenated form without braces, so both converters tag groups
            // with the same string.
            string synchronizationIdStr = $"{synchronizationId:D}";

            ExternalGroupDescription result =
                new ExternalGroupDescription(company.Id.ToString(), company.Name, false, synchronizationIdStr);

            return result;
        }

        public static ExternalGroupDescriptionWithColor ConvertToPersonGroupWithColor(this OrionWsdlService.TCompany company, Guid synchronizationId)
        {
            string synchronizationIdStr = $"{synchronizationId:D}";
    
            ExternalGroupDescriptionWithColor result =
                new ExternalGroupDescriptionWithColor(company.Id.ToString(), company.Name, false, synchronizationIdStr, "FF123456");

            return result;
        }
    }
}
