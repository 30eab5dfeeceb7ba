/*
 * The element's text is read as an integer, so a template element containing 3 gives a PlateType
 * of 3.
 */
using System;
using System.Xml.Serialization;

namespace PlateRecognition.Server.Calvara.Features.FeatureXml
{
    [Serializable]
    public class CalvaraXmlPlateTemplate
    {
        [XmlText]
        public int PlateType { get; set; }
    }
}
