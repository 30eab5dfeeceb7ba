/*
 * Turns a TPersonData record into external-sync person descriptions by copying the name parts and
 * the numeric id as strings, then attaching the sync id and the extra info. The photo variant also
 * fills a division list and a Base64 photo list, and either list may come back empty.
 */
using Gardalor.ExternalSystemSync;
using OrionWsdlService;
using System;
using System.Collections.Generic;

namespace OrionPlugin.FaceSync
{
    internal static class ConvertToPersonFaceExtension
    {
        public static ExternalPersonDescription ConvertToPersonFace(this TPersonData person, Guid synchronizationId, string synchronizationAdditionalInfo)
        {
            // The "D" format writes the Guid as 32 hex digits in hyphenated groups, and that text
            // is what gets passed on.
            var synchronizationIdAsString = string.Format("{0:D}", synchronizationId);
            var firstName = person.FirstName;

            var middleName = person.MiddleName;

            var lastName = person.LastName;

            var personFace = new ExternalPersonDescription(person.Id.ToString(), firstName, middleName, lastName, synchronizationAdditionalInfo, synchronizationIdAsString);
            return personFace;
        }

        public static ExternalPersonDescriptionWithPhoto ConvertToPersonFaceWithPhoto(this TPersonData person, Guid synchronizationId, string synchronizationAdditionalInfo)
        {
            var synchronizationIdAsString = string.Format("{0:D}", synchronizationId);

            var photos = new List<string>();
            var firstName = person.FirstName;
            var middleName = person.MiddleName;
            var lastName = person.LastName;
            var id = person.Id.ToString();
            var divisionIds = new List<string>();
            // A company becomes a division only if its id is nonzero and its name is non-empty;
            // for example, id 5 with an empty name adds no division.
            if (person.CompanyId != 0 && !string.IsNullOrEmpty(person.Company))
            {
                var divisionId = person.CompanyId.ToString();
                divisionIds.Add(divisionId);
            }
            if (person.Photo != null)
            {
                // At most one photo is sent, as the Base64 text of the raw bytes.
                photos.Add(Convert.ToBase64String(person.Photo));
            }

            var personFace = new ExternalPersonDescriptionWithPhoto(id, firstName, middleName, lastName, synchronizationAdditionalInfo, synchronizationIdAsString, divisionIds, photos);
            return personFace;
        }
    }
}
