/*
 * Extension methods that map Parsec person records to external person descriptions. Both copy the
 * first, middle and last names, use the ID as text for the external id and the synchronization
 * GUID as the external system id, and pass the caller's additional info through unchanged. The
 * photo variant also lists ORG_ID as the person's only group and adds PHOTO as a Base64 face image
 * when it is present.
 */
using System;
using System.Collections.Generic;
using Gardalor.ExternalSystemSync;
using ParsecService;

namespace ParsecPlugin.Parsec.WebServiceResultsMapping
{
    static class PersonMapping
    {
        public static ExternalPersonDescription ConvertToPersonFace(this BaseObject baseObject, System.Guid synchronizationId, string synchronizationAdditionalInfo)
        {
            // If baseObject is not a Person, "as" yields null and the next line throws
            // NullReferenceException rather than InvalidCastException.
            var person = baseObject as Person;

            var firstName = person.FIRST_NAME;
            var middleName = person.MIDDLE_NAME;
            var lastName = person.LAST_NAME;
            var externalId = person.ID.ToString();
            var synchSourceID = synchronizationId.ToString();
            return new ExternalPersonDescription(
                externalId, 
                firstName, 
                middleName, 
                lastName, 
                additionalInfo: synchronizationAdditionalInfo, 
                externalSystemId: synchSourceID);
        }

        public static ExternalPersonDescriptionWithPhoto ConvertToPersonFaceWithPhoto(this PersonWithPhoto person, System.Guid synchronizationId, string synchronizationAdditionalInfo)
        {
            // Stays empty when there is no photo, so an empty list is passed instead of null.
            var photos = new List<string>();

            var firstName = person.FIRST_NAME;
            var middleName = person.MIDDLE_NAME;
            var lastName = person.LAST_NAME;
            var externalId = person.ID.ToString();
            var synchSourceID = synchronizationId.ToString();
            // Exactly one group id, taken from ORG_ID; a person is never mapped to several groups
            // here.
            var groups = new string[] { person.ORG_ID.ToString() };
            if (person.PHOTO != null)
                photos.Add(Convert.ToBase64String(person.PHOTO));

            return new ExternalPersonDescriptionWithPhoto(
                externalId, 
                firstName, 
                middleName, 
                lastName,
                additionalInfo: synchronizationAdditionalInfo, 
                externalSystemId: synchSourceID, 
                externalGroupsIds: groups,
                faceImagesInBase64: photos);
        }
    }
}
