using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.ExternalSystemSync
{
    /// <summary>A person of an external system as its face provider lists it (its id there, its names, the
    /// synchronization's note and id).</summary>
    public class ExternalPersonDescription
    {
        public ExternalPersonDescription(string externalId, string firstName, string patronymic, string secondName, string additionalInfo,
            string externalSystemId)
        {
            ExternalId = externalId;
            FirstName = firstName;
            Patronymic = patronymic;
            SecondName = secondName;
            AdditionalInfo = additionalInfo;
            ExternalSystemId = externalSystemId;
        }

        public string ExternalId { get; }
        public string FirstName { get; }
        public string Patronymic { get; }
        public string SecondName { get; }
        public string AdditionalInfo { get; }
        public string ExternalSystemId { get; }
    }

    /// <summary>A person with the ids of its groups in the external system and its photos (Base64).</summary>
    public class ExternalPersonDescriptionWithPhoto : ExternalPersonDescription
    {
        public ExternalPersonDescriptionWithPhoto(string externalId, string firstName, string patronymic, string secondName, string additionalInfo,
            string externalSystemId, IEnumerable<string> externalGroupsIds, IEnumerable<string> faceImagesInBase64)
            : base(externalId, firstName, patronymic, secondName, additionalInfo, externalSystemId)
        {
            ExternalGroupsIds = externalGroupsIds.ToList();
            FaceImagesInBase64 = faceImagesInBase64.ToList();
        }

        public IList<string> ExternalGroupsIds { get; }
        public IList<string> FaceImagesInBase64 { get; }
        public bool HasPhoto => FaceImagesInBase64.Count > 0;
    }

    /// <summary>A group of persons of an external system (its id there, name, whether its persons are intercepted).</summary>
    public class ExternalGroupDescription
    {
        public ExternalGroupDescription(string externalId, string name, bool? intercept, string externalSystemId)
        {
            ExternalId = externalId;
            Name = name;
            Intercept = intercept;
            ExternalSystemId = externalSystemId;
        }

        public string ExternalId { get; }
        public string Name { get; }
        public bool? Intercept { get; }
        public string ExternalSystemId { get; }
    }

    /// <summary>A group with the colour its persons are shown in.</summary>
    public class ExternalGroupDescriptionWithColor : ExternalGroupDescription
    {
        public ExternalGroupDescriptionWithColor(string externalId, string name, bool? intercept, string externalSystemId, string color)
            : base(externalId, name, intercept, externalSystemId)
        {
            Color = color;
        }

        public string Color { get; }
    }

    /// <summary>The base of the errors of a synchronization with an external system.</summary>
    public class SynchronizationException : Exception
    {
        public SynchronizationException()
        {
        }

        public SynchronizationException(string message) : base(message)
        {
        }

        public SynchronizationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
