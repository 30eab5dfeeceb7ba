/*
 * Chooses which concrete settings class to create for a legacy external-system JSON object, so the
 * base converter can then fill it. An id that is present and not Guid.Empty decides the type by
 * comparing it with each class's fixed id; otherwise the name is compared with each class's
 * default name. A JSON object that matches neither path throws.
 */
using System;
using System.Linq;
using Gardalor.ExternalSystemSync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExternalSystemDataSync.Settings
{
    internal class ExternalSystemSettingsConverter : JsonCreationConverter<ExternalSystemSettings>
    {
        private const string FieldName = "id";
        private const string LegacyFieldName = "name";

        protected override ExternalSystemSettings CreateEmptyInstance(JObject jObject, Type objectType)
        {
            //For old format (3.3 and below) name - is unique
            var idProperty = jObject[FieldName];
            // A missing id, or one equal to Guid.Empty, falls back to the name; for example
            // {"name":"parsec"} with no id yields a ParsecSettings.
            if (idProperty == null || (Guid) idProperty.ToObject(typeof(Guid)) == Guid.Empty)
            {
                var nameProperty = jObject[LegacyFieldName];
                if (nameProperty == null) throw new SynchronizationException($"TypeConverterJsonAdapter: misstype {objectType}");

                // Names are compared with exact, case-sensitive string equality, so "Orion" would
                // not match "orion".
                if (nameProperty.ToString() == OrionSettings.DefaultSystemName)
                {
                    return new OrionSettings();
                }

                if (nameProperty.ToString() == ParsecSettings.DefaultSystemName)
                {
                    return new ParsecSettings();
                }

                if (nameProperty.ToString() == FileSystemFaceSyncSettings.DefaultSystemName)
                {
                    return new FileSystemFaceSyncSettings();
                }

                //name was set in an unknown format
                throw new IndexOutOfRangeException($"TypeConverterJsonAdapter: missvalue {objectType} {idProperty}");
            }

            //For others especially in the new format (begining from 3.4) id - is unique
            if ((Guid)idProperty.ToObject(typeof(Guid)) == new Guid(OrionSettings.DefaultSystemNameId))
            {
                return new OrionSettings();
            }

            if ((Guid)idProperty.ToObject(typeof(Guid)) == new Guid(ParsecSettings.DefaultSystemNameId))
            {
                return new ParsecSettings();
            }

            // The file-system id comes from FaceProviderFactory.FileSystemSystemId rather than
            // from a string constant on the settings class.
            if ((Guid)idProperty.ToObject(typeof(Guid)) == FaceProviderFactory.FileSystemSystemId)
            {
                return new FileSystemFaceSyncSettings();
            }

            //name was set in an unknown format
            throw new IndexOutOfRangeException($"TypeConverterJsonAdapter: missvalue {objectType} {idProperty}");

        }
    }
}
