/*
 * Lists the camera's recorded minutes as one-minute archive fragments by opening an FTP session to
 * its SD card and scanning the dated video directories there. The requested UTC range is converted
 * to local time to filter directories by their own timestamps. Each distinct .mp4 timestamp in a
 * kept directory becomes a fragment whose start is converted back to UTC.
 */
using Gardalor.IpDevices.Storage.Archive;
using Basic.Utils.Network;
using MideDor.DevCon.Panasonic.Models.SD;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Gardalor.Config;

internal class ArchiveFragmentProvider12 : ArchiveFragmentProvider
{
  public ArchiveFragmentProvider12(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams)
  {
  }
  #region Методы
  private List<ArchiveFragment> _getFragments(DateTime fromUtc, DateTime toUtc)
  {
    var result = new List<ArchiveFragment>();
    var host = NetworkAddressHelper.GetAddressPart(ConParams.Address, AddressPart.Host, ConParams.Address);
    var credential = new NetworkCredential(ConParams.Login, ConParams.Password);
    var archiveFolderPath = SdCardFolders.GetVideoFolderName(credential, ConParams.Address, VideoStreamFormats.H264);
    // The FTP port comes from the port storage entry keyed 21, and every listing must run inside
    // this block because the client is disposed when it ends.
    using (var context = new FtpStorageClient(credential, host, ConParams.ExternalNetworkPortStorage[21].PortValue))
    {
      var archiveRootDirectory = $"{SdCardFolders.FindSdCardDrive(context, archiveFolderPath)}:/{archiveFolderPath}";
      var fromLocal = fromUtc.ToLocalTime();
      var toLocal = toUtc.ToLocalTime();
      // Both bounds are inclusive, and only directories are filtered, so files inside a kept
      // directory that fall after toLocal are still returned.
      var dirs = SdCardFolders.GetDirectoryEntries(context, archiveRootDirectory).Where(x => x.Item2 >= fromLocal && x.Item2 <= toLocal);

      foreach (var dir in dirs)
      {
        var fileInfos = SdCardFolders.GetFileEntries(context, $"{archiveRootDirectory}/{dir.Item1}", ".mp4", false);
        // Files with equal timestamps collapse into one fragment, so two files stamped 10:05 local
        // give a single fragment from 10:05 to 10:06, expressed in UTC.
        foreach (var fragment in fileInfos.GroupBy(x => x.Item2)) // each 1 minute has a fragment
        {
          var ts = fragment.Key.ToUniversalTime();
          result.Add(new ArchiveFragment(ts, ts.AddMinutes(1)));
        }
      }
    }
    return result;
  }

  public override List<ArchiveFragment> GetArchiveFragments(DateTime startUtc, DateTime endUtc)
  {
    return _getFragments(startUtc, endUtc);
  }
  #endregion
}
