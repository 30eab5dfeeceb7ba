/*
 * Wraps an XElement so dynamic member access walks child elements: reading obj.Name looks up the
 * child of that name and returns it wrapped, carrying the same ignoreNamespace flag, or null when
 * absent. Conversions parse the element's text with Convert.ChangeType, the indexer reads
 * attributes, and Children wraps every direct child. Documents come from a file or from a string
 * via Parse, both read with the same reader settings.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// Обертка над XElement, позволяющая работать с xml-документом как c динамическим объектом
/// </summary>
[Obsolete("Устарело, оставлено для совместимости")]
public class XmlDynamicElement : DynamicObject
{
	private readonly XElement element;
	private readonly bool ignoreNamespace;

	public XElement Element // для совместимости
	{
		get { return element; }
	}

	#region construct
	/// <summary>
	/// This constructor leaves ignoreNamespace false, so member lookups on a file-loaded tree use
	/// plain names.
	/// </summary>
	public XmlDynamicElement(string filename)
	{
		// Загрузка документа.
		using (XmlReader reader = XmlReader.Create(filename, CreateReaderSettings()))
		{
			element = XElement.Load(reader);
		}
	}
	private XmlDynamicElement(string xml, bool ignoreNamespace)
	{
		// Здесь ignore - вполне условное наименование
		this.ignoreNamespace = ignoreNamespace;

		// загрузка документа из строки
		using (XmlReader reader = XmlReader.Create(new StringReader(xml), CreateReaderSettings()))
		{
			element = XElement.Load(reader);
		}
	}

	public static XmlDynamicElement Parse(string xml, bool ignoreNamespace = false)
	{
		return new XmlDynamicElement(xml, ignoreNamespace);
	}
	private XmlDynamicElement(XElement xml, bool ignoreNamespace)
	{
		this.ignoreNamespace = ignoreNamespace;
		element = xml;
	}

	private static XmlReaderSettings CreateReaderSettings()
	{
		XmlReaderSettings settings = new XmlReaderSettings();
		settings.IgnoreWhitespace = true;
		// DTDs are parsed with no resolver, so external entities are not fetched, and entity
		// expansion is capped at 10,000,000 characters.
		settings.DtdProcessing = DtdProcessing.Parse;
		settings.MaxCharactersFromEntities = 10000000;
		settings.XmlResolver = null;
		return settings;
	}
	#endregion


	public override bool TryGetMember(GetMemberBinder binder, out object result)
	{
		if (element == null)
		{
			result = null;
			return false;
		}

		string name;
		// With the flag set and a namespaced element, the lookup uses the expanded form, e.g.
		// namespace urn:a and member Item give {urn:a}Item, matching children in the parent's
		// namespace; without the flag an unprefixed name matches only children in no namespace.
		if (ignoreNamespace && !string.IsNullOrEmpty(element.Name.NamespaceName))
		{
			name = string.Format("{{{0}}}{1}", element.Name.NamespaceName, binder.Name);
		}
		else
		{
			name = binder.Name;
		}

		XElement child = element.Element(name);

		if (child == null)
		{
			result = null;
		}
		else
		{
			result = new XmlDynamicElement(child, ignoreNamespace);
		}

		// Returning true even for a missing child makes the dynamic access yield null instead of
		// throwing a binder exception.
		return true;
	}

	public List<object> Children
	{
		get
		{
			if (element != null)
			{
				var children = new List<XElement>(element.Elements());
				var results = new List<object>(children.Count);

				results.AddRange(children.Select(CreateChild));

				return results;
			}

			return null;
		}
	}

	public override bool TryConvert(ConvertBinder binder, out object result)
	{
		try
		{
			// For example, text "42" converted to int yields 42; text that cannot convert falls
			// back to the base, which reports failure.
			result = Convert.ChangeType(element.Value, binder.ReturnType);

			return true;
		}
		catch
		{
			return base.TryConvert(binder, out result);
		}
	}

	/// <summary>
	/// Метод позволяет получить внутреннее значение узла
	/// </summary>
	public override string ToString()
	{
		return element != null ? element.Value : string.Empty;
	}

	public string this[string attribute]
	{
		get
		{
			if (element == null)
			{
				return string.Empty;
			}

			XAttribute attr = element.Attribute(attribute);
			if (attr != null)
			{
				return attr.Value;
			}
			else
			{
				return string.Empty;
			}
		}
	}

	private XmlDynamicElement CreateChild(XElement child)
	{
		return new XmlDynamicElement(child, ignoreNamespace);
	}
}
