/*
 * Parses a device XML document and calls the callback once for each element with the given local
 * name, in document order, passing the id attribute made zero-based and the val attribute as an
 * integer.
 */
using System;
using System.Xml.Linq;
using Gardalor;

internal static class QuidoXmlParser
{
    public const string DigitalInputElement = "din";
    public const string DigitalOutputElement = "dout";
    public static void ParseDigitalPorts(string b, string c, Action<int, int> e)
    {
        // Malformed XML makes XDocument.Parse throw, and the exception leaves this method.
        XDocument xDocument = XDocument.Parse(b);
        if (xDocument.Root == null)
        {
            Logger.Warning("Отсутствует корневой XML-элемент цифровых входов Quido {1873FC48-9D78-4020-AF70-BC51C6840214}");
            return;
        }
        XNamespace xmlns = xDocument.Root.Name.Namespace;
        // Elements are matched in the root element's namespace, so an element in any other
        // namespace is not found.
        var enumerable = xDocument.Descendants(xmlns + c);
        foreach (var item in enumerable)
        {
            XAttribute xAttribute = item.Attribute("id");
            XAttribute xAttribute2 = item.Attribute("val");
            if (xAttribute == null || xAttribute2 == null)
            {
                Logger.Warning("Отсутствуют атрибуты XML-элемента цифрового входа Quido  {F888420D-53E7-4670-8D5B-2CFF06BB4199}");
                continue;
            }
            if (string.IsNullOrEmpty(xAttribute.Value) || string.IsNullOrEmpty(xAttribute2.Value))
            {
                Logger.Warning("Не удалось распарсить индекс и значение цифрового выхода Quido {F0AEC228-8A93-4900-A2AA-AE94A6531F2E}");
                continue;
            }
            // Example: id="1" val="0" gives callback(0, 0); both values are parsed with 0 passed
            // as the fallback.
            int arg = Basic.ConvertHelper.StringToInt(xAttribute.Value, 0) - 1;
            int arg2 = Basic.ConvertHelper.StringToInt(xAttribute2.Value, 0);
            e(arg, arg2);
        }
    }
}
