/*
 * Shared base for the JSON request processors registered in these files. Process checks that both
 * the server setting and the license allow the integration, then calls the subclass's
 * HandleRequest. Parameter readers and handlers signal bad input by throwing
 * ChannelUnavailableException, which Process turns into a 400 JSON error with the exception
 * message and a log entry.
 */
using System;
using System.Globalization;
using System.Net;
using System.Web;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;

abstract class DortevikRequestProcessorBase : RequestProcessorBase
{
    private readonly ILicenseParametersReader _licenseParametersReader;
    private readonly ServerSettings _serverSettings;

    protected abstract void HandleRequest();

    protected DortevikRequestProcessorBase(IServerSettingsCache serverSettingsCache, ILicenseParametersReader licenseParametersReader)
    {
        _licenseParametersReader = licenseParametersReader;
        // Settings are read once at construction and kept in the field for this processor
        // instance.
        _serverSettings = serverSettingsCache.GetCachedServerSettings();
    }

    public sealed override void Process()
    {
        try
        {
            // Both flags must be true; either one off rejects every request before the subclass
            // runs.
            if (!_serverSettings.IsDortevikIntegrationEnabled || !_licenseParametersReader.LicenseParameters.DortevikIntegration)
            {
                throw new ChannelUnavailableException("Dortevik integration is not enabled in server settings");
            }

            HandleRequest();
        }
        catch (ChannelUnavailableException ex)
        {
            // Only ChannelUnavailableException is caught here; any other exception leaves Process
            // unhandled.
            SendError(ex.Message);

            Log.AddMessage(string.Format("An error occured while request \"{0}\" processing", GetRequest().GetAbsolutePath()), ex, string.Empty, false);
        }
    }

    protected Guid ReadCameraId()
    {
        Guid cameraId;
        // The query key is the lowercase "cameraid"; a missing key throws from
        // ReadStringParameter, a non-Guid value throws below.
        if (Guid.TryParse(ReadStringParameter("cameraid"), out cameraId))
        {
            return cameraId;
        }

        throw new ChannelUnavailableException("The parameter \"cameraId\" has invalid format");
    }

    protected DateTime ReadDateTimeParameter(string paramName)
    {
        DateTime dateTime;
        // A value with no zone is taken as local time and then converted, so the result is always
        // UTC; for example on a UTC+3 server "2020-01-01T12:00:00" becomes 09:00 UTC.
        if (DateTime.TryParse(ReadStringParameter(paramName), DateTimeFormatInfo.InvariantInfo,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeLocal, out dateTime))
        {
            return dateTime;
        }

        throw new ChannelUnavailableException(string.Format("The parameter \"{0}\" has invalid format", paramName));
    }

    protected double GetDoubleParamValue(string paramName)
    {
        double val;
        // Invariant culture means "." is the decimal separator; NumberStyles.Number accepts a sign
        // and thousands separators but no exponent.
        if (double.TryParse(ReadStringParameter(paramName), NumberStyles.Number, NumberFormatInfo.InvariantInfo, out val))
        {
            return val;
        }

        throw new ChannelUnavailableException(string.Format("The parameter \"{0}\" has invalid format", paramName));
    }

    protected string ReadStringParameter(string paramName)
    {
        if (!GetParameters().ContainsKey(paramName))
        {
            throw new ChannelUnavailableException(string.Format("A \"{0}\" parameter is required", paramName));
        }

        // The raw value is URL-decoded before any parsing.
        return HttpUtility.UrlDecode(GetParameters()[paramName]);
    }

    protected void SendError(string message, HttpStatusCode status = HttpStatusCode.BadRequest)
    {
        var error = new ErrorResponse2
        {
            Message = message
        };

        SendResponse(error, status);
    }

    protected void SendResponse(object response, HttpStatusCode statusCode = HttpStatusCode.OK)
    {
        var responseString = JsonHelper.Serialize(response, true);
        WriteText(statusCode, "application/json", responseString);
    }

    private static readonly ErrorLogger2 Log = new ErrorLogger2("DortevikErrors", 10000, false);
}
