/*
 * Turns a configured panoramic mode into the camera or view-area id used in Axis stream requests,
 * reading the camera's parameter list text. Three lookups are tried in a fixed order: by area
 * number, as a quad view, and by view name, with the first success winning. If none succeeds, an
 * error is logged through a throttled logger and "1" is returned. View names from the camera and
 * from the configuration are both normalised to upper case without spaces, and the camera's view
 * indices are converted to the 1-based ids the requests use.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam;

internal static class PanoramicModeResolver
{
    private const string InformationCategory = "Axis panoramic mode";

    /// <summary>
    /// One static logger is shared by all calls, so repeated fallbacks go through the same
    /// throttling.
    /// </summary>
    private static readonly RateLimitedLogger Notifier = new RateLimitedLogger(60000, false);

    /// <summary>
    /// The comparison with this value is ordinal and case-sensitive, so a state of "Yes" does not
    /// count as enabled.
    /// </summary>
    private const string EnabledState = "yes";

    /// <summary>
    /// Интересует режим отображения камеры
    /// https://www.axis.com/ru-ru/products/axis-panomorphic/use-camera#2-select-a-view-area
    /// </summary>
    internal static string GetPanoramicMode(PanoramicMode configuredPanoramicMode, string cameraParameters)
    {
        // The name-to-index map is parsed once and used by both the area-number lookup and the
        // name lookup.
        var supportedPanoramicModes = ParseCameraNames(cameraParameters);

        string mode;
        if (TryGetPanoramicModeAsViewAreaMode(configuredPanoramicMode, supportedPanoramicModes, out mode))
            return mode;

        if (TryGetPanoramicModeAsQuadMode(configuredPanoramicMode, cameraParameters, out mode))
            return mode;

        if (TryGetPanoramicModeAsCommonPanoramicMode(configuredPanoramicMode, supportedPanoramicModes, cameraParameters, out mode))
            return mode;

        Notifier.ThrottledError(InformationCategory,
            "Undefined panoramic mode is obtained from the camera, will be used default panoramic mode.", false);
        return "1";
    }

    /// <summary>
    /// Returns true only when some root.Image.I&lt;n&gt;.Enabled line has n equal to index and its
    /// state exactly "yes". Null or empty parameters give false. For example, index 2 with
    /// "root.Image.I2.Enabled=yes" gives true.
    /// </summary>
    internal static bool IsCameraChannelEnabled(int index, string parameters)
    {
        var enabledParameterFinded = false;

        if (!string.IsNullOrEmpty(parameters))
        {
            var enabledValues = Regex.Matches(parameters, @"root.Image.I(?<index>\d+).Enabled=(?<state>\w+)", RegexOptions.Multiline);

            foreach (Match enabledMatch in enabledValues)
            {
                var enabledValueIndex = enabledMatch.Groups["index"].Value;
                var enabledValueState = enabledMatch.Groups["state"].Value;

                if (string.IsNullOrEmpty(enabledValueState))
                    continue;

                if (string.IsNullOrEmpty(enabledValueIndex))
                    continue;

                int intEnabledValueIndex;
                var enValueTryResult = int.TryParse(enabledValueIndex, out intEnabledValueIndex);
                // The group holds only digits, so TryParse fails only on overflow, and that index
                // is then treated as 1.
                if (!enValueTryResult)
                    intEnabledValueIndex = int.Parse("1");

                var strictViewAreaMatch = index == intEnabledValueIndex;
                var viewAreaIsEnabled = enabledValueState.Equals(EnabledState);

                if (strictViewAreaMatch && viewAreaIsEnabled)
                {
                    enabledParameterFinded = true;
                    break;
                }
            }
        }

        return enabledParameterFinded;
    }

    internal static bool IsQuadCamera(string cameraParameters)
    {
        return IntParser.Matches(cameraParameters, "source=quad")
               || IntParser.Matches(cameraParameters, "Q6000");
    }

    /// <summary>
    /// For example, "View Area 1" becomes "VIEWAREA1". An empty name logs an error and yields an
    /// empty string.
    /// </summary>
    private static string Unify(string areaName)
    {
        if (!string.IsNullOrEmpty(areaName))
            return areaName.ToUpper().Replace(" ", string.Empty);

        ErrorLogger.LogError("Ошибка при унификации названия зоны{BF0B3DAB-2C21-4D9A-AA65-9D12C28427D5}");
        return string.Empty;
    }

    /// <summary>
    /// Гарантируется, что индекс <see cref="IDictionary{TKey,TValue}"/> начинается с 0
    /// </summary>
    internal static Dictionary<string, int> ParseCameraNames(string cameraParameters)
    {
        var dct = new Dictionary<string, int>();
        if (string.IsNullOrEmpty(cameraParameters))
            return dct;

        var matches = Regex.Matches(cameraParameters, @"root.Image.I(?<index>\d+).Name=(?<name>.*)$", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);

        foreach (Match zone in matches)
        {
            var index = zone.Groups["index"].Value;
            // With Multiline, the name capture runs to the end of the line, and Trim also drops
            // any trailing carriage return.
            var name = zone.Groups["name"].Value.Trim();

            if (string.IsNullOrEmpty(name))
                continue;

            if (string.IsNullOrEmpty(index))
                continue;

            name = Unify(name);

            // When two views normalise to the same name, the first index in the text is kept.
            if (!dct.ContainsKey(name))
                dct.Add(name, int.Parse(index));
        }

        return dct;
    }

    /// <summary>
    /// Succeeds only when the selected name is among the camera's views and that view is enabled. A
    /// view at raw index 0 becomes "1".
    /// </summary>
    private static bool TryGetPanoramicModeAsCommonPanoramicMode(
        PanoramicMode targetPanoramicMode,
        IDictionary<string, int> supportedByCameraPanoramicModes,
        string cameraParameters,
        out string panoramicMode)
    {
        panoramicMode = string.Empty;

        var name = GetSelectedPanoramicModeName(targetPanoramicMode);

        int type;
        var mdTypeFinded = supportedByCameraPanoramicModes.TryGetValue(name, out type);
        if (supportedByCameraPanoramicModes.Count == 0 || !mdTypeFinded)
            // либо поддерживаемые камерой режимы вообще не найдены // либо в камере нет выбранного типа
            return false;

        var enabled = IsCameraChannelEnabled(type, cameraParameters);
        if (!enabled)
            // не включен данный вид просмотра
            return false;

        // нумерация видов просмотра в камере начинается с 0, а в параметрах запроса изображения - с 1
        type++;
        panoramicMode = type.ToString();

        return true;
    }

    /// <summary>
    /// Returns the literal "quad" when the camera looks like a quad device and the selected mode
    /// name matches "Quad".
    /// </summary>
    private static bool TryGetPanoramicModeAsQuadMode(PanoramicMode panoramicMode, string cameraParameters, out string quadMode)
    {
        quadMode = string.Empty;

        var selectedPanoramicModeName = GetSelectedPanoramicModeName(panoramicMode);

        if (!IsQuadCamera(cameraParameters))
            // если в эскизах нет шаблона, то значит это не quad
            return false;

        if (!IntParser.Matches(selectedPanoramicModeName, "Quad")) // проверка НЕ строгая, т.к. QUAD значение "захардкоженное"
            return false;

        const string Quad = "quad";
        quadMode = Quad;
        return true;
    }

    /// <summary>
    /// AxisPanoramicMode instances supply NameForPlugin, and other modes are named by the factory.
    /// The result is normalised like camera names but without Unify's empty check, so the name must
    /// not be null.
    /// </summary>
    private static string GetSelectedPanoramicModeName(PanoramicMode panoramicMode)
    {
        var xmlMode = panoramicMode as AxisPanoramicMode;
        // требуется только имя без Id
        var name = xmlMode != null ? xmlMode.NameForPlugin : PanoramicModeFactory.GetName(panoramicMode);
        return name.ToUpper().Replace(" ", string.Empty);
    }

    /// <summary>
    /// Оказалось, что режим просмотра может существовать в стандартном режиме и NOT_SET в тоже время
    /// </summary>
    private static bool TryGetPanoramicModeAsViewAreaMode(
        PanoramicMode targetPanoramicMode,
        Dictionary<string, int> supportedCameraPanoramicModes,
        out string viewAreaMode)
    {
        viewAreaMode = string.Empty;

        if (!(targetPanoramicMode is PanoramicModeAreaNumber notSupportedPanormicMode))
            return false;

        var isSupported = FindSupportedModeByArea(supportedCameraPanoramicModes, notSupportedPanormicMode.AreaNumber, out viewAreaMode);

        return isSupported;
    }

    /// <summary>
    /// Returns the first entry, in dictionary enumeration order, whose key ends in digits equal to
    /// area, as its index plus one. For example, VIEWAREA2 at index 1 with area 2 gives "2". Keys
    /// without trailing digits are skipped.
    /// </summary>
    private static bool FindSupportedModeByArea(Dictionary<string, int> dct, int area, out string value)
    {
        value = string.Empty;

        foreach (var entry in dct)
        {
            var areaMatch = Regex.Match(entry.Key, @"\d+$");
            if (!areaMatch.Success)
                continue;

            // Leading zeros are ignored, so a key ending in "02" matches area 2.
            var a = int.Parse(areaMatch.Value);
            if (a == area)
            {
                var t = entry.Value + 1;
                value = t.ToString();
                return true;
            }
        }

        return false;
    }
}
