using System.Collections.Generic;
using System.Text.RegularExpressions;

using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam;

/// <summary>
/// Вспомогательный класс для видеопотока
/// </summary>
internal static class PanoramicModeHelper
{
    /// <summary>
    /// Начало имени зоны
    /// </summary>
    private const string ANGLE_NAME = "ViewArea";

    /// <summary>
    /// Начало имени зоны
    /// </summary>
    private const string BASE_NAME = "Video";

    /// <summary>
    /// Состояние режима отображения включено
    /// </summary>
    private const string TRUE_STATE = "yes";

    /// <summary>
    /// Возвращает вариант зоны видеопотока, которая задана в panoramicModes
    /// </summary>
    /// <param name="panoramicMode">Параметр панорамного режима</param>
    /// <param name="imageParams">Доступные модели зон</param>
    /// <returns>Вариант зоны видеопотока, которая задана в panoramicModes</returns>
    internal static string GetPanoramicMode(PanoramicMode panoramicMode, string imageParams)
    {
        //словарь - ключ имя зоны превью, значение индекс зоны превью
        Dictionary<string, int> dict = BuildAreaIndexMap(imageParams);

        //имя выбранной зоны превью
        string selectedName = GetSelectedPanoramicModeName(panoramicMode, imageParams);

        //индекс выбранной зоны превью
        int indexSelected;
        // An unknown or missing area falls back to stream "1".
        if (dict.Count == 0 || !dict.TryGetValue(selectedName, out indexSelected))
        {
            Logger.WriteLogMessage("Не удалось найти выбранный панорамный режим среди доступных {2C2DCBDA-E314-4951-ABF4-6B89FC935D49}");
            return "1";
        }

        //если выбрана модель мультистрима
        if (IsQuadSource(imageParams))
        {
            // A selected name containing "Quad" in a quad-source setup selects the combined view
            // "quad" instead of an index.
            if (selectedName.IndexOf("Quad", System.StringComparison.InvariantCultureIgnoreCase) != -1)
                return "quad";

            //выбранный префикс соответствует выбранной области
            ++indexSelected;
            return indexSelected.ToString();
        }

        //выбран основной поток
        bool flagEnabled = IsAreaEnabled(indexSelected, imageParams);
        // A disabled area falls back to "1" rather than its own index.
        if (flagEnabled == false)
            return "1";

        //выбранный префикс соответствует выбранной области
        ++indexSelected;
        return indexSelected.ToString();           
    }

    /// <summary>
    /// Возвращает выбранный панорамный режим
    /// </summary>
    /// <param name="panoramicMode">Параметр панорамного режима</param>
    /// <param name="imageParams">Доступные модели зон</param>
    /// <returns>Выбранный панорамный режим</returns>
    internal static string GetSelectedPanoramicModeName(PanoramicMode panoramicMode, string imageParams)
    {
        PanoramicModeAreaNumber asNum = panoramicMode as PanoramicModeAreaNumber;
        if (asNum != null)
        {
            if (IsQuadSource(imageParams))
            {
                //если выбранный поток не основной, то проверка ведется по имени base
                string basePart = GetBaseName(imageParams);
                // Quad sources name their areas after I0's base name rather than ViewArea. For
                // example, base "Video" and area 2 give "VIDEO2".
                return NormalizeName(string.Concat(basePart, asNum.AreaNumber));
            }

            return NormalizeName(string.Concat(ANGLE_NAME, asNum.AreaNumber));
        }

        AxisPanoramicMode axMode = panoramicMode as AxisPanoramicMode;
        string selectedName = axMode != null ? axMode.NameForPlugin : EnumNameResolver.GetName(panoramicMode);
        // Normalized like NormalizeName so it matches the map keys, but without its empty-value
        // check.
        return selectedName.ToUpper().Replace(" ", string.Empty);
    }

    /// <summary>
    /// Возвращает корректный вариант имени префикса для МЕ-С
    /// </summary>
    /// <param name="parameter">Имя префикса</param>
    /// <returns>Корректный вариант имени префикса для МЕ-С</returns>
    private static string GetBaseName(string parameter)
    {
        // The dots in the pattern are unescaped and so match any character. \w+ stops at the first
        // space or punctuation in the name.
        Match match = Regex.Match(parameter, @"root.Image.I0.Name=(?<basePart>\w+)");
        if (!match.Success)
            return BASE_NAME;

        return match.Groups["basePart"].Value; 
    }

    /// <summary>
    /// Возвращает признак активности выбранного префикса
    /// </summary>
    /// <param name="selectedPrefixNumber">Номер префикса</param>
    /// <param name="parameters">Внутренние параметры камеры</param>
    /// <returns>True - для данной модели камеры при выбранном префиксе область включена, 
    /// False - для данной модели камеры при выбранном префиксе область выключена</returns>
    internal static bool IsAreaEnabled(int selectedPrefixNumber, string parameters)
    {
        string strParams = parameters;
        if (string.IsNullOrEmpty(strParams))
            return false;

        MatchCollection mc = Regex.Matches(strParams, @"root.Image.I(?<index>\d+).Enabled=(?<state>\w+)", RegexOptions.Multiline);
        bool flagEnabled = false;
        foreach (Match match in mc)
        {
            string strPrefixNumber = match.Groups["index"].Value;
            string state = match.Groups["state"].Value;
            if (string.IsNullOrEmpty(state) == false && string.IsNullOrEmpty(strPrefixNumber) == false)
            {
                // An unparsable index counts as 1.
                int i0 = Basic.ConvertHelper.StringToInt(strPrefixNumber, int.Parse("1"));
                // The state must be exactly lowercase "yes"; any other casing counts as disabled.
                if (selectedPrefixNumber == i0 && state.Equals(TRUE_STATE))
                {
                    flagEnabled = true;
                    break;
                }
            }
        }

        return flagEnabled;
    }

    /// <summary>
    /// Возвращает признак поддержки модели AXIS-M-xxxP-xxxQ-xxx со стриминами:
    /// - основным; Q7424-R; Q6000; Q6000-E
    /// - мультистримингом; M3007, M3027, M3105-L
    /// </summary>
    /// <param name="parameter">Строка с моедлями управления отображением Areе зоны в префикcе</param>
    /// <returns>True - если модель камеры AXIS-M-xxxP-xxxQ-xxx, False - в противном случае</returns>
    internal static bool IsQuadSource(string parameter)
    {
        // Either marker anywhere in the parameter text makes this true.
        return 
            IntParser.QueryStringIndex(parameter, "source=quad") || 
            IntParser.QueryStringIndex(parameter, "Q6000");
    }

    /// <summary>
    /// Возвращает унифицированное имя префикса без лишних пробелов, все буквы в верхнем регистре
    /// </summary>
    /// <param name="value">Значение из конфигурационных настроек</param>
    /// <returns>Унифицированное имя префикса</returns>
    internal static string NormalizeName(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            Logger.WriteLogMessage("Ошибка при унификации названия зоны{BF0B3DAB-2C21-4D9A-AA65-9D12C28427D5}");
            return string.Empty;
        }

        return value.ToUpper().Replace(" ", string.Empty);
    }

    /// <summary>
    /// Возвращает словарь наименований областей, которые определены в конфигурации камеры
    /// </summary>
    /// <param name="parameters">Внутренние параметры камеры</param>
    /// <returns>Словарь имен видов видимых областей</returns>
    internal static Dictionary<string, int> BuildAreaIndexMap(string parameters)
    {
        Dictionary<string, int> dict = new Dictionary<string, int>();
        string strParams = parameters;
        if (string.IsNullOrEmpty(strParams))
            return dict;

        // Names are captured to the end of each line, since Multiline makes $ match at line ends.
        // The Trim on the next line removes a trailing CR.
        MatchCollection mc = Regex.Matches(strParams, @"root.Image.I(?<index>\d+).Name=(?<name>.*)$", RegexOptions.Multiline);
        foreach (Match match in mc)
        {
            string strPrefixNumber = match.Groups["index"].Value;
            string name = match.Groups["name"].Value.Trim();
            if (string.IsNullOrEmpty(name) == false && string.IsNullOrEmpty(strPrefixNumber) == false)
            {
                name = NormalizeName(name);
                // On duplicate normalized names, the first index wins.
                if (!dict.ContainsKey(name))
                    dict.Add(name, int.Parse(strPrefixNumber));
            }
        }

        return dict;
    }
}
