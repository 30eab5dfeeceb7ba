/*
 * Holds the three allow lists that SafeSerializationBinder consults when deciding whether a type
 * may be bound during deserialization: exact type names, generic type name prefixes and assembly
 * module names. The lists are public fields read with Contains or prefix matching, so matching is
 * exact and case-sensitive, and every entry added widens what can be deserialized.
 */
using System.Collections.Generic;

internal static class AllowedTypes
{
    /// <summary>
    /// Compared against Type.FullName, or Namespace.Name when FullName is null, and only after the
    /// enum, interface, attribute, trusted-assembly, generic and array checks have not decided the
    /// case; nested types therefore appear with a plus sign, as in TimeZoneInfo+AdjustmentRule.
    /// </summary>
    public static readonly List<string> AllowedTypeNames = new List<string> 
    {
        "System.Object", 
        "System.Boolean", 
        "System.Byte", 
        "System.Double", 
        "System.Decimal", 
        "System.Single", 
        "System.String", 
        "System.Guid", 
        "System.DateTime", 
        "System.TimeSpan", 
        "System.IntPtr", 
        "System.Int16", 
        "System.Int32", 
        "System.Int64", 
        "System.UInt16", 
        "System.UInt32", 
        "System.UInt64", 
        "System.Version",
        "System.Uri",
        "System.Type",
        "System.Exception",
        "System.TimeZoneInfo",
        "System.TimeZoneInfo+AdjustmentRule",
        "System.TimeZoneInfo+TransitionTime",
        "System.Collections.Hashtable",
        "System.Collections.Specialized.NameValueCollection",
        "System.Collections.CaseInsensitiveHashCodeProvider",
        "System.Collections.CaseInsensitiveComparer",
        "System.Collections.ArrayList",
        "System.Drawing.Color",
        "System.Drawing.RectangleF",
        "System.Drawing.PointF",
        "System.Drawing.Size",
        "System.Windows.Point",
        "System.Windows.Rect",
        "System.Windows.Size",
        "System.Windows.Int32Rect",
        "System.Windows.Vector",
        "System.Windows.Media.PixelFormat",
        "System.Windows.Media.Matrix",
        "System.Xml.XmlQualifiedName",
        "System.Collections.ArrayList",
        "System.Security.Cryptography.X509Certificates.X509Certificate2",
        "System.Net.CookieCollection",
        "System.Text.Encoding",
        "System.Net.IPEndPoint",
        "System.Net.IPAddress",
        "System.Net.WebException",
        "System.Net.Sockets.SocketException",
        "System.Globalization.TextInfo",
        "System.Globalization.CompareInfo",
        "System.IO.IOException"
    };

    /// <summary>
    /// Each entry ends with the backtick that comes before the generic arity, so a constructed
    /// List&lt;int&gt;, whose Namespace.Name is System.Collections.Generic.List`1, matches; the
    /// binder then checks each type argument on its own, so List&lt;X&gt; passes only if X is
    /// allowed too.
    /// </summary>
    public static readonly List<string> AllowedGenericPrefixes = new List<string>
    {
        "System.Lazy`",
        "System.Action`",
        "System.Tuple`",
        "System.Nullable`",
        "System.Collections.Generic.List`",
        "System.Collections.Generic.Dictionary`",
        "System.Collections.Generic.KeyValuePair`",
        "System.Collections.Generic.LinkedList`",
        "System.Collections.Generic.HashSet`",
        "System.Collections.Generic.ByteEqualityComparer`",
        "System.Collections.Generic.EnumEqualityComparer`",
        "System.Collections.Generic.GenericEqualityComparer`",
        "System.Collections.Generic.LongEnumEqualityComparer`",
        "System.Collections.Generic.NullableEqualityComparer`",
        "System.Collections.Generic.ObjectEqualityComparer`",
        "System.Collections.Generic.SByteEnumEqualityComparer`",
        "System.Collections.Generic.ShortEnumEqualityComparer`",
        "System.Collections.ObjectModel.ReadOnlyCollection`"
    };

    /// <summary>
    /// Matched against the manifest module file name of a type's assembly; any type in these
    /// modules is accepted with no further checks, including its generic arguments.
    /// </summary>
    public static readonly List<string> TrustedAssemblyNames = new List<string> { "Basic.dll", "MideDor.dll" };
}
