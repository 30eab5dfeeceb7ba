/*
 * Builds the query that polls the states of input or output contacts.
 * CreateContactStateUpdateQuery chooses a group name, a count key and a query template by port
 * type. It then fetches the group's parameter list from the device to learn how many contacts
 * exist. Finally, it fills the template with the numbers from one to that count, separated by
 * commas. With the default paths and two outputs, the result is
 * "/cgi-bin/io/output.cgi?check=1,2".
 */
using System;
using System.Text.RegularExpressions;

internal static class ContactStateQueries
{
    private static int GetContactCount(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, string contactCountQuery, string contactTypeTemplate)
    {
        var regex = new Regex(string.Format("{0}\\s*=\\s*(?<count>\\d+)", contactTypeTemplate), RegexOptions.IgnoreCase);

        var webRequest = WebRequestFactory.CreateWebRequest(new CgiRequest2(conParams, contactCountQuery));
        var webRequestHelper = new CgiWebClient(false);

        var content = webRequestHelper.DownloadString(webRequest, null, null, null);

        if (string.IsNullOrEmpty(content))
        {
            Logger.LogError(string.Format("Не удалось получить кол-во {0}. Query: {1}", contactTypeTemplate, contactCountQuery));
            // A failed or empty reply counts as zero contacts, so the built query ends with an
            // empty number list.
            return 0;
        }

        // Whitespace is stripped before matching, so a line like "NbrOfOutputs = 4" is read as
        // "NbrOfOutputs=4".
        return Basic.ConvertHelper.StringToInt(regex.Match(ResponseDecoder.RemoveAllWhiteSpaces(content)).Groups["count"].Value, 0);
    }

    public static string CreateContactStateUpdateQuery(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Basic.Device.Alarm.DigitalPortType portType, string configQueryPart, string contactUpdateQueryPart)
    {
        string contactTypeName, contactTypeTemplate, contactUpdateQueryTemplate;

        switch (portType)
        {
            case Basic.Device.Alarm.DigitalPortType.Input:

                contactTypeName = "Input";
                contactTypeTemplate = "NbrOfInputs";
                contactUpdateQueryTemplate = "{0}?checkactive={1}";

                break;
            case Basic.Device.Alarm.DigitalPortType.Output:

                contactTypeName = "Output";
                contactTypeTemplate = "NbrOfOutputs";
                contactUpdateQueryTemplate = "{0}?check={1}";

                break;
            default:
				throw new NotSupportedException("Неизвестный тип тревожных контактов {F25592FA-D480-47A8-B42F-01547EC70AE4}");
        }

        var contactCountQuery = string.Format("{0}?action=list&group={1}", configQueryPart, contactTypeName);
        var contactCountValue = GetContactCount(conParams, contactCountQuery, contactTypeTemplate);

        string contactNumbersString = string.Empty;

        // With a count of zero the loop adds nothing, and the query becomes, for example,
        // "/cgi-bin/io/output.cgi?check=".
        for (int i = 1; i <= contactCountValue; i++)
        {
            contactNumbersString += string.Format("{0},", i);
        }

        // Removes the comma that the loop leaves after the last number.
        contactNumbersString = contactNumbersString.TrimEnd(',');

        return string.Format(contactUpdateQueryTemplate, contactUpdateQueryPart, contactNumbersString);
    }
}
