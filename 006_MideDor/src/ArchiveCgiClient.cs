using Basic.Exceptions;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The Uniview recorder's archive client of CgiArchiveStream.cs: the record search is UniviewArchiveClient's main-cgi
/// search (UniviewNvr.cs); a recorder that answers no LAPI request (the vendor's later API, which its camera drivers
/// speak) has the old firmware.
/// </summary>
internal class ArchiveCgiClient : UniviewArchiveClient
{
    private static readonly HttpResponseReader HttpClient = new HttpResponseReader();

    private readonly ConnectionParameters _conParams;

    public ArchiveCgiClient(ConnectionParameters conParams) : base(conParams)
    {
        _conParams = conParams;
    }

    public bool IsOldFirmware()
    {
        try
        {
            CgiRequestExecutor.ExecuteGetRequest(HttpClient, _conParams, "/LAPI/V1.0/System/TimePrivate");
            return false;
        }
        catch (CgiCommandExecutorException)
        {
            return true;
        }
    }
}
