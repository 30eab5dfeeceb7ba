/*
 * Exposes the archive client through ArchiveProviderBase. It creates a CgiWebClient executor when
 * none is given, and turns every failure into a logged error and an empty list.
 */
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Exceptions;
using System;
using System.Collections.Generic;

/// <summary>
/// Клиент к архиву.
/// </summary>
public class ArchiveFragmentsProvider2 : ArchiveProviderBase
{
    private readonly ArchiveFragmentsClient _archiveFragmentsClient;

    public ArchiveFragmentsProvider2(ConnectionParameters conParams, CgiCommandExecutor cgiCommandExecutor = null)
        : base(conParams)
    {
        CgiCommandExecutor cgiExec = cgiCommandExecutor ?? new CgiWebClient();
        _archiveFragmentsClient = new ArchiveFragmentsClient(conParams, cgiExec);
    }

    /// <summary>
    /// Callers cannot tell an empty archive from a failed request. On a CGI failure the inner
    /// client has already cleared its initialization, so a later call authenticates again.
    /// </summary>
    public override List<ArchiveFragment> GetArchiveFragments(DateTime begin, DateTime end)
    {
        try
        {
            List<ArchiveFragment> fragments = _archiveFragmentsClient.GetArchiveFragments(begin, end);
            return fragments;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Error on get fragments", "F05B402F-99DD-444C-A19D-B7B0CED98E81");
            return new List<ArchiveFragment>();
        }
    }
}
