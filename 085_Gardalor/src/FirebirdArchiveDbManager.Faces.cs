using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.RealTimeFrameProviding;

using FirebirdSql.Data.FirebirdClient;


/// <summary>
/// The face search of the Firebird manager: each listed channel is asked for up to objectsNum
/// face records through FaceSearchQuery, and the links of all channels come back in time order.
/// </summary>
public partial class FirebirdArchiveDbManager
{
    public override int FindInteractiveLinksArray(Guid dbId, InteractiveSearchParams searchParams, out FramePartLink[] links)
    {
        links = null;
        try
        {
            string fullpath = ObtainFullDbFilePath(dbId);
            if (fullpath == null)
            {
                return 0;
            }

            var found = new List<FramePartLink>();
            using (FbConnection conn = createFbConnection(fullpath))
            {
                FirebirdTable faceTable = ArchiveTableCompiler.CompileSpecialLogTable(
                    ArchiveDbConverter.CompileDefault(EventCatalog.GetInstance().EventDescriptions[typeof(FaceDetectedEvent).GUID]),
                    true);
                foreach (InteractiveSearchChannelParams channelParams in searchParams.ChannelParams)
                {
                    using (var cmd = new FbCommand("", conn))
                    {
                        if (!EnsureTableExists(cmd, dbId, faceTable))
                        {
                            return 0;
                        }

                        found.AddRange(faceSearchQuery.FindFaces(cmd, dbId, channelParams, searchParams, Settings, faceTable, searchParams.objectsNum));
                    }
                }
            }

            found.Sort(FramePartLink.CompareByTime);
            links = found.ToArray();
            return links.Length;
        }
        catch (Exception ex)
        {
            ThrowIfFirebirdServerIsDown(ex);
            LogSearchError("FindInteractiveLinksArray", dbId, searchParams, ex);
            return 0;
        }
    }

    private void LogSearchError(string message, Guid dbId, InteractiveSearchParams searchParams, Exception ex)
    {
        if (ex == null)
        {
            LoggerFactory.GetLogger("ArchiveServerSelects").LogInfo($"{message}: dbId={dbId}, from={searchParams.fromTime}, to={searchParams.toTime}");
        }
        else
        {
            LoggerFactory.GetLogger("ArchiveServerSelects").LogException(ex, $"{message}: dbId={dbId}");
        }
    }
}
