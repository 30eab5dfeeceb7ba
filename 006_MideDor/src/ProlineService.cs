using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using System;
using System.Text.RegularExpressions;
using HttpRequestSender = CgiWebClient;

#region Класс ProlineService

/// <summary>
/// Службы для устройств PROLINE-T.
/// </summary>
internal class ProlineService
{

    #region Регулярные выражения

    /// <summary>
    /// Для разбора значения частоты видеокадров.
    /// </summary>
    private readonly Regex frameRateRegex = new Regex(@"f_VIDEO_FRAMERATE\s*value\s*=\s*\d+\s*checked\s*>\s*(?<fps>\d+)");

    #endregion Регулярные выражения

    #region Поля класса

    /// <summary>
    /// Объект для выполнения CGI-команд.
    /// </summary>
    private readonly HttpRequestSender cgiCommandExecutor;

    /// <summary>
    /// Параметры подключения.
    /// </summary>
    private readonly ConnectionParameters _conParams;

    #endregion Поля класса

    #region Конструктор класса

    /// <summary>
    /// Создает новый объект класса ProlineService.
    /// </summary>
    /// <param name="conParams">Параметры подключения к устройству.</param>
    /// <param name="cgiCommandExecutor">Объект для безопасного выполнения CGI-команд.</param>
    public ProlineService(ConnectionParameters conParams, HttpRequestSender cgiCommandExecutor)
    {
        _conParams = conParams;
        this.cgiCommandExecutor = cgiCommandExecutor;
    }

    #endregion Конструктор класса

    #region Методы класса

    /// <summary>
    /// Получить максимально возможную частоту видеокадров.
    /// </summary>
    /// <returns>Значение частоты видеокадров.</returns>
    public Int32 ReadFrameRate()
    {
        // The frame rate is read from the configuration page, and the response is expected to
        // contain HTML with the checked option.
        String s = HttpRequestHelper.ExecuteGetRequest(cgiCommandExecutor, _conParams, "/config/tcfg_video.asp");

        // The match takes the text after the checked option's closing bracket; for example,
        // "f_VIDEO_FRAMERATE value=3 checked>25" gives 25, not the value attribute.
        Match m = frameRateRegex.Match(s);
        Int32 framerate;

        if (m.Success)
        {
            // The fps group holds only digits, but a number above Int32.MaxValue would make Parse
            // throw OverflowException.
            framerate = Int32.Parse(m.Groups["fps"].Value);
        }
        else
        {
            // A page without a matching checked option throws ParsingException instead of
            // returning a default value.
            throw new ParsingException("Не удалось распарсить значение частоты видеокадров");
        }


        return framerate;
    }

    #endregion Методы класса
}

#endregion Класс ProlineService
