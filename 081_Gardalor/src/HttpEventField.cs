/*
 * Describes one named field of an HTTP event: its declared data type, its value and the CLR type
 * of that value. If a null value is passed to the shorter constructor, ValueType is left null.
 */
using Gardalor.ClientServer.HttpApi;
using System;

public sealed class HttpEventField
{
    public HttpEventField(string name, HttpEventDataType dataType, object value, Type valueType)
    {
        Name = name;
        DataType = dataType;
        Value = value;
        ValueType = valueType;
    }

    /// <summary>A field whose value's CLR type is the value's own.</summary>
    public HttpEventField(string name, HttpEventDataType dataType, object value)
        : this(name, dataType, value, value?.GetType())
    {
    }

    public string Name { get; set; }

    public HttpEventDataType DataType { get; set; }

    public object Value { get; set; }

    public Type ValueType { get; set; }
}
