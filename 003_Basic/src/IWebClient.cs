/*
 * Declares reads over a prepared WebRequest that return the response body as a string, a byte
 * array, an open stream or a list of lines, or that return response headers or form fields as
 * string dictionaries. Every method except GetResponseHeaders takes optional request options,
 * extra headers and cookies, and each of these defaults to default(T), which is null for the
 * dictionary and the list.
 */
using System.Net;

using System.Collections.Generic;

using System.IO;


public interface IWebClient
{
  /// <summary>
  /// headers and cookies default to null, so an implementation has to treat null as meaning none.
  /// </summary>
  string ReadAsString(System.Net.WebRequest request, WebRequestOptions options = default(WebRequestOptions), System.Collections.Generic.Dictionary<string, string> headers = default(System.Collections.Generic.Dictionary<string, string>), System.Collections.Generic.List<System.Net.Cookie> cookies = default(System.Collections.Generic.List<System.Net.Cookie>));
  byte[] ReadAsBytes(System.Net.WebRequest request, WebRequestOptions options = default(WebRequestOptions), System.Collections.Generic.Dictionary<string, string> headers = default(System.Collections.Generic.Dictionary<string, string>), System.Collections.Generic.List<System.Net.Cookie> cookies = default(System.Collections.Generic.List<System.Net.Cookie>));
  System.IO.Stream OpenResponseStream(System.Net.WebRequest request, WebRequestOptions options = default(WebRequestOptions), System.Collections.Generic.Dictionary<string, string> headers = default(System.Collections.Generic.Dictionary<string, string>), System.Collections.Generic.List<System.Net.Cookie> cookies = default(System.Collections.Generic.List<System.Net.Cookie>));
  System.Collections.Generic.List<string> ReadLines(System.Net.WebRequest request, WebRequestOptions options = default(WebRequestOptions), System.Collections.Generic.Dictionary<string, string> headers = default(System.Collections.Generic.Dictionary<string, string>), System.Collections.Generic.List<System.Net.Cookie> cookies = default(System.Collections.Generic.List<System.Net.Cookie>));
  /// <summary>
  /// This is the only method without defaults, so options must be passed, and it accepts no extra
  /// headers or cookies.
  /// </summary>
  System.Collections.Generic.Dictionary<string, string> GetResponseHeaders(System.Net.WebRequest request, WebRequestOptions options);
  System.Collections.Generic.Dictionary<string, string> GetFormFields(System.Net.WebRequest request, WebRequestOptions options = default(WebRequestOptions), System.Collections.Generic.Dictionary<string, string> headers = default(System.Collections.Generic.Dictionary<string, string>), System.Collections.Generic.List<System.Net.Cookie> cookies = default(System.Collections.Generic.List<System.Net.Cookie>));
}
