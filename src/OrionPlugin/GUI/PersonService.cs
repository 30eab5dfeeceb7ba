/*
 * Extension methods turn a TPersonData record into the external person descriptions used for
 * synchronization. Both copy the three name parts, turn the numeric Id into a string and format
 * the synchronization id as text. The photo variant also fills a list of group ids and a list of
 * Base64 photos.
 */
using System;
using System.Collections.Generic;
using Gardalor.ExternalSystemSync;
using OrionWsdlService;

namespace OrionPlugin.GUI
{
    static class PersonService
    {
        public static ExternalPersonDescription ConvertToPersonFace(this TPersonData person, Guid synchronizationId, string synchronizationAdditionalInfo)
        {
            // The "D" format gives the GUID as 32 hex digits in hyphen-separated groups, with no
            // braces.
            var synchronizationIdString = string.Format("{0:D}", synchronizationId);
            var firstName = person.FirstName;
            var middleName = person.MiddleName;
            var lastName = person.LastName;

            var id = person.Id.ToString();
            var personData = new ExternalPersonDescription(id, firstName, middleName, lastName, synchronizationAdditionalInfo, synchronizationIdString);

            return personData;
        }

        public static ExternalPersonDescriptionWithPhoto ConvertToPersonFaceWithPhoto(this TPersonData person, Guid synchronizationId, string synchronizationAdditionalInfo)
        {
            var synchronizationIdString = string.Format("{0:D}", synchronizationId);
            var photoBase64 = new List<string>();

            var firstName = person.FirstName;
            var middleName = person.MiddleName;
            var lastName = person.LastName;
            var id = person.Id.ToString();

            var groupsId = new List<string>();
            // A group is added only when the company id is nonzero and the company name is
            // nonempty. For example, CompanyId 5 with an empty Company gives an empty group list.
            if (person.CompanyId != 0 && !string.IsNullOrEmpty(person.Company))
            {
                var currentPersonGroupId = person.CompanyId.ToString();
                groupsId.Add(currentPersonGroupId);
            }

            // Without a photo the list stays empty rather than holding a null entry; with one it
            // holds a single Base64 string.
            if (person.Photo != null)
            {
                photoBase64.Add(Convert.ToBase64String(person.Photo));
            }

            var personData =
                new ExternalPersonDescriptionWithPhoto(id,
                    firstName,
                    middleName,
                    lastName,
                    synchronizationAdditionalInfo,
                    synchronizationIdString,
                    groupsId,
                    photoBase64);

            return personData;
        }
    }
}
