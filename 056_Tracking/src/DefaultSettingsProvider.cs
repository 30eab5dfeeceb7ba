using Gardalor.Analysis.TrackerNS;

public class DefaultSettingsProvider
{
    /// <summary>
    /// Not used by GetDefaultSettings below; changing them leaves the library defaults unchanged.
    /// </summary>
    public const int DefaultObjectWidth = 10; // Ширина объекта по умолчанию в %.
    public const int DefaultGroupLimit = 5; // Высота объекта по умолчанию в %.

    /// <summary>
    /// Возвращает настройки трекера по умолчанию.
    /// </summary>
    /// <returns>Настройки трекера по умолчанию</returns>
    public static LibChannelParamWrapper GetDefaultSettings()
    {
        var wrapper = new LibChannelParamWrapper();

        // imageWidth and imageHeight of -1 leave the frame size unset here; min/max sizes and
        // speeds are raw library units.
        wrapper.param = new LibChannelParam
                        {
                            minHeight = 4500,
                            minWidth = 4500,
                            maxHeight = 13500,
                            maxWidth = 13500,
                            maxSpeedX = 60000,
                            maxSpeedY = 60000,
                            needDebugPaint = 0,
                            flags = 0,
                            imageWidth = -1,
                            imageHeight = -1,
                            trackerType = 0,
                        };

        return wrapper;
    }
}
