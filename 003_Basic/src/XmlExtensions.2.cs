using System;
using System.Data;
using System.Text;
using System.Xml.Linq;

/// <summary>
/// Методы расширения для XDocument
/// </summary>
public static class XmlExtensions
{
    /// <summary>
    /// Возвращает документ в виде строки
    /// </summary>
    /// <param name="doc">Документ</param>
    /// <returns>Документ в виде строки</returns>
    public static string ToXmlString(this XDocument doc)
    {
        if (doc == null)
            throw new ArgumentNullException("doc");

        var sb = new StringBuilder();

        // The UTF-8 writer makes the XML declaration say utf-8, even though the result is an
        // in-memory .NET string.
        using (var tw = new EncodedStringWriter(sb, Encoding.UTF8))
        {
            doc.Save(tw);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Безопасно возвращает значение из xml-файла, если такая нода отсутствует, викидывает ошибку с историей поиска.
    /// </summary>
    /// <param name="xElement">Элемент, в котором осуществляется поиск</param>
    /// <param name="nodeNames">Массив, содержащий имена элементов в порядке поиска</param>
    /// <returns>Найденный указанный элемент</returns>
    public static XElement ElementByPath(this XElement xElement, params string[] nodeNames)
    {
        if (nodeNames == null)
            throw new ArgumentNullException("nodeNames");


        // Records every name tried so far, so the exception message shows how far the search got.
        string SearchStory = string.Empty;

        var e = xElement;

        // An empty name list returns xElement itself. A null xElement throws
        // NullReferenceException on the first name.
        foreach (var x in nodeNames)
        {
            SearchStory += string.Format("\"{0}\" ", x);
            e = e.Element(x);

            if (e == null)
            {
                throw new NoNullAllowedException(String.Format("Не удалось найти элемент: \"{0}\". История поиска: {1}", x, SearchStory));
            }
        }

        return e;
    }
}
