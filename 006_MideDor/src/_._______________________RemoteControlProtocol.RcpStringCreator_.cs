using System.Data;
using System.Xml.Linq;
using MideDor.DevCon.Bosch.RemoteControlProtocol;

/// <summary>
/// Мастер строк протокола RCP.
/// </summary>
internal static class RcpCommandHelper
{
    /// <summary>
    /// Возвращает строку запроса CGI к серверу устройства для получения информации о состоянии камеры.
    /// </summary>
    /// <param name="command">Код команды.</param>
    /// <param name="payloadType">Тип возвращаемого значения.</param>
    /// <param name="direction">Направленность операции c данными (чтение/запись).</param>
    /// <param name="linenum">Номер канала камеры.</param>
    /// <returns>Строка для формирования запроса к серверу камеры.</returns>
    public static string CreateRcpString(Bosch_RCP_Commands command, Bosch_RCP_PayloadType payloadType, Bosch_RCP_Direction direction, int linenum = 1)
    {
        // The command code is written as four lowercase hex digits, e.g. command 0x1 gives
        // "command=0x0001"; type and direction are written as the enum names.
        string cgiCommand = string.Format("/rcp.xml?command=0x{0:x4}&type={1}&direction={2}&num={3}", (int)command, payloadType, direction, linenum);
        return cgiCommand;
    }

    /// <summary>
    /// Возвращает строку запроса CGI к серверу устройства для получения информации о состоянии камеры.
    /// </summary>
    /// <typeparam name="T">Тип передаваемых данных.</typeparam>
    /// <param name="command">Код команды.</param>
    /// <param name="payloadType">Тип возвращаемого значения.</param>
    /// <param name="direction">Направленность операции c данными (чтение/запись).</param>
    /// <param name="linenum">Номер канала камеры.</param>
    /// <param name="payload">Передаваемые на сервер данные.</param>
    /// <returns>Строка для формирования запроса к серверу камеры.</returns>
    public static string CreateRcpString<T>(Bosch_RCP_Commands command, Bosch_RCP_PayloadType payloadType, Bosch_RCP_Direction direction,
                                            int linenum = 1, T payload = default(T))
    {
        string cgiCommand = CreateRcpString(command, payloadType, direction, linenum);
        // A null payload is left out; any other value, including 0, is sent.
        if (payload != null)
        {
            cgiCommand += string.Format("&payload={0}", payload);
        }

        return cgiCommand;
    }

    public static int ParseRcpScValue(XElement devResponseXElement)
    {
        // Reads the decimal form of the result from the <result><dec> element; int.Parse throws if
        // it is not an integer.
        string mResponse = XElementSearchTools.GetChildElementsOrThrowException(devResponseXElement, "result", "dec").Value;
        return int.Parse(mResponse);
    }

    /// <summary>
    /// Преобразует строку XML в объект XElement.
    /// </summary>
    /// <param name="strResp">XML-строка.</param>
    /// <returns>Объект XElement.</returns>
    /// <exception cref="NoNullAllowedException">Строка XML является пустой.</exception>
    public static XElement ParseXElementFromSring(string strResp)
    {
        // An empty or null response is reported as failure to get alarm data, not as an XML parse
        // error.
        if (string.IsNullOrEmpty(strResp))
            throw new NoNullAllowedException("Bosch alarm: не удалось получить данные тревог");
        return XDocument.Parse(strResp).Root;
    }
}
