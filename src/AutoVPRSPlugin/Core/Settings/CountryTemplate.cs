/*
 * Country settings mapped from XML: an activation order, an ISO code and three lists of plate
 * templates. Two checks report whether the allowed list or the inverse list has entries.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PlateRecognition.Common;

namespace AutoVPRSPlugin.Core.Settings
{
    [Serializable]
    public class CountryTemplate
    {
        [XmlElement("order")]
        public int ActivateOrder { get; set; }

        /// <summary>
        /// Код страны ISO
        /// </summary>
        [XmlElement("code")]
        public int IsoCode { get; set; }

        [XmlElement("type")]
        public List<PlateTemplate> PlateTemplates { get; set; }

        /// <summary>
        /// Типы разрешенных шаблонов
        /// </summary>
        [XmlElement("allowed")]
        public List<PlateTemplate> AllowedPlateTemplates { get; set; }

        /// <summary>
        /// Типы запрещенных шаблонов
        /// </summary>
        [XmlElement("inverse")]
        public List<PlateTemplate> InversePlateTemplates { get; set; }

        /// <summary>
        /// A null list throws inside the try. The exception is logged at debug level and the method
        /// returns false, the same result as for an empty list.
        /// </summary>
        public bool ExistCountryInverseTemplates()
        {
            try
            {
                if (InversePlateTemplates.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogDebug(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Handles null and empty the same way as ExistCountryInverseTemplates, applied to the
        /// allowed list: both give false, and only a non-empty list gives true.
        /// </summary>
        public bool IsCountryAllowed()
        {
            try
            {
                if (AllowedPlateTemplates.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogDebug(ex.Message);
            }
            return false;
        }
    }
}
