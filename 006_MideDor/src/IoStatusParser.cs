using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Basic.Exceptions;

public static class IoStatusParser
{
  /// <summary>
  /// Each pattern captures only one digit, so port numbers above 9 are never matched as such.
  /// </summary>
  private static readonly Regex OutputsRegex = 
    new Regex(@"<btn(?<number>\d)>(?<state>(up)|(dn))", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

  private static readonly Regex InputsRegex = 
    new Regex(@"<led(?<number>\d)>(?<state>1|0)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

  /// <summary>
  /// The dot is unescaped and matches any character, but Version.TryParse still has to accept the
  /// captured text.
  /// </summary>
  private static readonly Regex DeviceVersionRegex =
    new Regex(@"<ver>(?<version>\d{4}.\d{2}.\d{2})</ver>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

  /// <summary>
  /// Получает список цифровых входов (кнопок).
  /// </summary>
  /// <param name="responseString">Строковый ответ устройства.</param>
  public static List<DigitalPort> ParseDigitalInputs(string responseString)
  {
    // Reads the btn tags, where "dn" marks a port as active.
    return ParseGenericResponse(responseString, OutputsRegex, "dn");
  }

  /// <summary>
  /// Получает список выходов (LED).
  /// </summary>
  /// <param name="responseString">Строковый ответ устройства.</param>
  public static List<DigitalPort> ParseOutputs(string responseString)
  {
    // Reads the led tags, where "1" marks a port as active.
    return ParseGenericResponse(responseString, InputsRegex, "1");
  }

  /// <summary>
  /// Пытается определить версию бинарника устройства.
  /// </summary>
  /// <param name="responseString">Строковый ответ устройства.</param>
  /// <param name="version">Версия устройства (если определена).</param>
  public static bool TryParseVersion(string responseString, out System.Version version)
  {
    version = null;
    if (String.IsNullOrEmpty(responseString))
    {
      return false;
    }

    var match = DeviceVersionRegex.Match(responseString);
    if (!match.Success)
    {
      return false;
    }

    var versionString = match.Groups["version"].Value;
    return System.Version.TryParse(versionString, out version);
  }

  /// <summary>
  /// Разбирает ответ устройства на IO.
  /// </summary>
  /// <param name="input">Строковый ответ устройства.</param>
  /// <param name="regex">Формат строковых данных.</param>
  /// <param name="activePortStateString">Строковое значение для активного выхода.</param>
  private static List<DigitalPort> ParseGenericResponse(string input, Regex regex, string activePortStateString)
  {
    // Empty input and input with no matching tags both throw rather than return an empty list, so
    // callers never get zero ports back.
    if (String.IsNullOrEmpty(input))
    {
      throw new ParsingException("Input-Output status info is empty");
    }

    var outputCollection = regex.Matches(input);
    if (outputCollection.Count == 0)
    {
      throw new ParsingException("Invalid format of Input-Output status info");
    }

    var result = new List<DigitalPort>();
    foreach (Match output in outputCollection)
    {
      var numberGroup = output.Groups["number"];
      var portNumber = Int32.Parse(numberGroup.Value);

      // Any state other than the active string, compared case-sensitively, maps to 0, so "UP" and
      // "DN" both give 0 even though the regex ignores case.
      var state = output.Groups["state"].Value == activePortStateString ? 1 : 0;

      var port = new DigitalPort(portNumber, state);
      result.Add(port);
    }

    return result;
  }
}
