/*
 * Asks the camera for its software version through magicBox.cgi and hands back the raw response
 * text through an out parameter.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

public class FirmwareVersionReader
{
    private static readonly CameraWebClient
        _webClient = new CameraWebClient();

    private readonly ConnectionParameters _conParams;

    public FirmwareVersionReader(
        ConnectionParameters connParams )
    {
        _conParams = connParams;
    }

    /// <summary>
    /// Returns true only when the response is non-empty. A CgiCommandExecutorException is logged
    /// and turned into false, leaving the out value null, while any other exception propagates. An
    /// empty response also returns false, with the out value set to that empty string.
    /// </summary>
    public bool TryGetSoftwareVersion(
        out string releaseDate )
    {
        releaseDate = null;

        try
        {
            string queryString = "/cgi-bin/magicBox.cgi?action=getSoftwareVersion";
            releaseDate = HttpRequester.ExecuteGetRequest(
                                                          _webClient,
                                                          _conParams,
                                                          queryString );

            if ( !String.IsNullOrEmpty( releaseDate ) )
            {
                return true;
            }
        }
        catch ( CgiCommandExecutorException ex )
        {
            ErrorLogger._Wv29BKXwuazX6JmjILyquGUtNk(
                                                    ex,
                                                    "Ошибка при попытке получить дату релиза прошивки камеры!" );
        }

        return false;
    }
}
