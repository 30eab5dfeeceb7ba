/*
 * Plate type number read from an element's text content.
 */
using System;
using System.Xml.Serialization;

namespace AutoVPRSPlugin.Core.Settings
{
    [Serializable]
    public class PlateTemplate
    {
        [XmlText]
        public int PlateType { get; set; }
    }
}
