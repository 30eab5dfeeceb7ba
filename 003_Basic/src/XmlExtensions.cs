using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml.Linq;

/// <summary>
/// Методы расширения для работы с Linq to Xml
/// </summary>
public static class XmlExtensions
{
	/// <summary>
	/// Создает строку с xml документом
	/// </summary>
	/// <param name="doc">Xml Linq документ</param>
	/// <returns>Строка содержащая xml документ с указанием utf-8 кодировки</returns>
	public static string ToXmlString(this XDocument doc)
	{
	  if (doc == null) 
	    throw new ArgumentNullException("doc");

	  // Saving through an EncodingStringWriter makes the XML declaration say utf-8. A plain
	  // StringWriter would report utf-16.
	  var sb = new StringBuilder();

	  using (var textWriter = new EncodingStringWriter(sb, Encoding.UTF8))
	  {
	    doc.Save(textWriter);
	  }
	  return sb.ToString();
	}

  /// <summary>
  /// Возвращает вложенный элемент, найденный по цепочке имён узлов
  /// </summary>
  /// <param name="xElement">Элемент, с которого начинается поиск</param>
  /// <param name="nodeNames">Имена узлов по порядку вложенности</param>
  /// <exception cref="ArgumentNullException"></exception>
  /// <exception cref="NoNullAllowedException"></exception>
  public static XElement GetElementByPath(this XElement xElement, params string[] nodeNames)
  {
    if (xElement == null) 
      throw new ArgumentNullException("xElement");

    if (nodeNames == null) 
      throw new ArgumentNullException("nodeNames");

    // Records the names visited so far, so the exception message shows the whole path up to the
    // missing node.
    string history = string.Empty;

    var currentElement = xElement;

    // An empty name list returns xElement itself.
    foreach (var nodeName in nodeNames)
    {
      history += string.Format("\"{0}\" ", nodeName);
      
      // Names are used without a namespace, so elements in a default namespace are not found this
      // way.
      currentElement = currentElement.Element(nodeName);
      // The first missing step throws instead of returning null.
      if (currentElement == null)
        throw new NoNullAllowedException(string.Format("Не удалось найти элемент: \"{0}\". История поиска: {1}",
          nodeName, history));
    }

    return currentElement;
  }

  /// <summary>
  /// Возвращает все элементы документа с указанным именем в пространстве имён по умолчанию
  /// </summary>
  /// <param name="doc">Xml Linq документ</param>
  /// <param name="name">Имя элемента</param>
  public static IEnumerable<XElement> GetDescendantsByName(this XDocument doc, string name)
  {
    // Throws NullReferenceException if the document has no root. Only elements in the root's
    // default namespace are matched.
    var defaultNamespace = doc.Root.GetDefaultNamespace();
    return doc.Descendants(defaultNamespace + name);
  }

  /// <summary>
  /// Возвращает дочерний элемент с указанным именем в пространстве имён по умолчанию
  /// </summary>
  /// <param name="xElement">Родительский элемент</param>
  /// <param name="name">Имя элемента</param>
  public static XElement GetElementByName(this XElement xElement, string name)
  {
    var defaultNamespace = xElement.GetDefaultNamespace();
    // Returns null when no such child exists. The namespace is taken from this element, not from
    // the document root.
    return xElement.Element(defaultNamespace + name);
  }
} //endclass
