using System;

/// <summary>
/// Методы расширения для строк
/// </summary>
public static partial class StringExtensions
{
  /// <summary>
  /// Приводит символы к одному виду, например приводит \r\n к \n
  /// </summary>
  /// <param name="str"></param>
  public static string NormalizeLineEndings(this string str)
  {
    if (str == null)
      throw new ArgumentNullException("str");

    // Only CRLF pairs change. A lone \r is left as it is.
    return str.Replace("\r\n", "\n");
  } //EndFunc
}
