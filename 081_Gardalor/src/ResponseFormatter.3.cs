/*
 * Chooses how a response object becomes text, and its content type, from the "responsetype"
 * request parameter. "json" gives indented JSON, and "jsonp" gives that JSON wrapped in a fixed
 * jsonMethod(...) call. Any other value, or no parameter, gives indented XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Gardalor;

public abstract class ResponseFormatter
{
    public abstract string Serialize(object value);

    public abstract string ContentType { get; }

    public static ResponseFormatter Create(Dictionary<string, string> parameters)
    {
        String t;
        // Matching ignores case, so "JSON" also selects JSON.
        if (parameters.TryGetValue("responsetype", out t) && t.ToLowerInvariant() == "json")
        {
            return new JsonResponseFormatter();
        }
        else if (parameters.TryGetValue("responsetype", out t) && t.ToLower() == "jsonp")
        {
            return new JsonpResponseFormatter();
        }
        return new XmlResponseFormatter();
    }
}

class JsonResponseFormatter : ResponseFormatter
{
    public override string Serialize(object value)
    {
        var json = new JsonConverter().Serialize(value, true);
        return WrapResponse(json);
    }

    /// <summary>
    /// Hook for subclasses; the JSONP formatter overrides it to wrap the JSON text.
    /// </summary>
    protected virtual string WrapResponse(string json)
    {
        return json;
    }

    public override string ContentType
    {
        get
        {
            return "application/json";
        }
    }
}

class JsonpResponseFormatter : JsonResponseFormatter
{
    protected override string WrapResponse(string json)
    {
        // The callback name is fixed rather than read from the request. For example, {"a":1}
        // becomes "jsonMethod( ", a newline, {"a":1}, a newline and ");".
        return string.Format("jsonMethod( \n {0} \n);", json);
    }

    public override string ContentType
    {
        get
        {
            return "application/javascript";
        }
    }
}

class XmlResponseFormatter : ResponseFormatter
{
    public override string Serialize(object value)
    {
        // A null value produces an empty body rather than an XML document.
        if (value == null)
            return string.Empty;

        var settings = new XmlWriterSettings
        {
            Indent = true,
            IndentChars = "  ",
            NewLineChars = "\r\n",
            Encoding = Encoding.UTF8
        };

        var serializer = new XmlSerializer(value.GetType());

        var sb = new StringBuilder();
        // The writer has to be disposed before sb is read so that all buffered output is flushed
        // into it.
        using (var writer = XmlWriter.Create(sb, settings))
            serializer.Serialize(writer, value);
        return sb.ToString();
    }

    public override string ContentType
    {
        get
        {
            return "text/xml";
        }
    }
}
