/*
 * Enums that XmlSerializer stores as "0" and "1"; note Yes maps to "0".
 */
using System.Xml.Serialization;

namespace Localization.Xml
{
	#region Enums

    public enum LocalizationTarget
    {
        [XmlEnum("0")]
        XamlOnly,

        [XmlEnum("1")]
        XamlAndCode,
    }

    public enum TranslationOptions
    {
        [XmlEnum("0")]
        Yes,
        [XmlEnum("1")]
        No,
    }

    #endregion
}
