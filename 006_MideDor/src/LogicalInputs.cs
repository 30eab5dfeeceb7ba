/*
 * Maps a LogicalInputs XML document with Secured and Tamper children onto plain classes for
 * XmlSerializer. Every leaf value is kept as a string, so flags such as Inverted or Enabled are
 * not parsed as booleans here, and an absent element leaves its property null.
 */
using System.Xml.Serialization;

[XmlRoot(ElementName = "LogicalInputs")]
public class LogicalInputs
{
	private Secured secured;
	
	private Tamper tamper;

	[XmlElement(ElementName = "Secured")]
	public Secured Secured
	{
		get { return secured; }
		set { secured = value; }
	}

	[XmlElement(ElementName = "Tamper")]
	public Tamper Tamper
	{
		get { return tamper; }
		set { tamper = value; }
	}
}

[XmlRoot(ElementName = "Secured")]
public class Secured
{
	private string name;
	
	private string inverted;
	
	[XmlElement(ElementName = "Name")]
	public string Name
	{
		get { return name; }
		set { name = value; }
	}

	[XmlElement(ElementName = "Inverted")]
	public string Inverted
	{
		get { return inverted; }
		set { inverted = value; }
	}
}

/// <summary>
/// Uses a Json.NET property name rather than an XML mapping and binds the JSON key "id".
/// </summary>
public class Identified
{
	private string id;
	
	[Newtonsoft.Json.JsonProperty("id")]
	public string Id
	{
		get { return id; }
		set { id = value; }
	}
}

[XmlRoot(ElementName = "Tamper")]
public class Tamper
{
	private string enabled;
	
	/// <summary>
	/// Typed as object, so the Template element has no fixed shape in this mapping.
	/// </summary>
	private object template;
	
	private string name;
	
	private string switchBlockingEnabled;
	
	[XmlElement(ElementName = "Enabled")]
	public string Enabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	[XmlElement(ElementName = "Template")]
	public object Template
	{
		get { return template; }
		set { template = value; }
	}

	[XmlElement(ElementName = "Name")]
	public string Name
	{
		get { return name; }
		set { name = value; }
	}

	[XmlElement(ElementName = "SwitchBlockingEnabled")]
	public string SwitchBlockingEnabled
	{
		get { return switchBlockingEnabled; }
		set { switchBlockingEnabled = value; }
	}
}
