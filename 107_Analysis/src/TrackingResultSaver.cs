/*
 * Writes tracking comparison results to disk as tab-separated text files. SaveResults picks a root
 * data folder from the first usable archive drive, or from a fixed default path, and creates a
 * subfolder named by the target id. It then writes one ".ndat" file per non-null comparison. Each
 * file holds the comparison result, a column header and one line per cluster. Clusters come
 * straight from the sample, or are built from index clusters first.
 */
using System;
using System.Globalization;
using System.IO;
using Gardalor.Analysis.NeuroTracking;
using Gardalor.Config;

public class TrackingResultSaver
{
    /// <summary>
    /// The column order here must match the field order written by FormatClusterLine.
    /// </summary>
    protected static string ClusterHeader = "PART \t" + "SIZE \t" + "X \t" + "Y \t" + "L \t" + "A \t" + "B ";
    /// <summary>
    /// Uses the invariant culture so the decimal separator is always '.', with 3 decimals for size
    /// and position and 2 for L, a, b; for example, a Size of 1.5 is written as "1.500".
    /// </summary>
    public static string FormatClusterLine(PartCluster cluster)
    {
        return cluster.Part.ToString(CultureInfo.InvariantCulture) + '\t' +
               cluster.Size.ToString("F3",CultureInfo.InvariantCulture) + '\t' +
               cluster.X.ToString("F3", CultureInfo.InvariantCulture) + '\t' +
               cluster.Y.ToString("F3", CultureInfo.InvariantCulture) + '\t' +
               cluster.L.ToString("F2",CultureInfo.InvariantCulture) + '\t' +
               cluster.a.ToString("F2",CultureInfo.InvariantCulture) + '\t' +
               cluster.b.ToString("F2",CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Сохранить результат
    /// </summary>
    /// <param name="trackingResult"></param>
    /// <returns>Количество записанных файлов</returns>
    public int SaveResults(TrackingResult trackingResult)
    {
        // Returns 0 without touching the disk when there are no results, or when no data folder
        // could be prepared; only comparisons that SaveComparison reports as saved are counted.
        int savedCount = 0;
        if (trackingResult != null && trackingResult.Results != null && trackingResult.Results.Count > 0)
        {
            string rootFolder = GetNeuroDataFolder();
            if (!String.IsNullOrEmpty(rootFolder))
            {
                string targetFolder = GetTargetFolder(rootFolder, trackingResult);
                for (int count = trackingResult.Results.Count, i = 0; i < count; i++)
                {
                    if (SaveComparison(targetFolder, trackingResult.Results[i]))
                    {
                        savedCount++;
                    }
                }
            }
        }
        return savedCount;
    }

    private string GetNeuroDataFolder()
    {
        // Uses the first drive, in list order, that has Correct status, a non-empty id and the
        // database enabled.
        var driveSettings = ArchiveServices.ServerSettings.archiveDrivesList;
        int driveCount = driveSettings.Count;
        string csPath = String.Empty;
        for (int i = 0; i < driveCount; i++)
        {
            if (driveSettings[i].DriveStatus == ArchiveDriveStatus.Correct &&
                driveSettings[i].DriveId != Guid.Empty &&
                driveSettings[i].EnableDatabaseOnDrive)
            {
                // таки это пригодный жёсткий диск - запоминаем его для найденного объекта 
                csPath = Path.Combine(driveSettings[i].DriveName, driveSettings[i].Path);
                break;
            } //else некорректный диск
        }

        if (String.IsNullOrEmpty(csPath))
        {
            csPath = @"C:\MacroscopArchive";
        }

        // The "NeuroData" subfolder is appended to whichever path was chosen, drive or default.
        csPath = Path.Combine(csPath, "NeuroData");
        if (!Directory.Exists(csPath))
        {
            try
            {
                Directory.CreateDirectory(csPath);
            }
            catch (IOException pex)
            {
                csPath = String.Empty; // Почистим от греха
                ErrorLogger.LogMessage("Neuro data folder error: " + pex);
            }
        }
        return csPath;
    }

    private string GetTargetFolder(string rootFolder, TrackingResult trackingResult)
    {
        // Each target gets its own subfolder named by TargetID; creation errors here are not
        // caught and propagate to the caller.
        string csPath = Path.Combine(rootFolder, trackingResult.TargetID.ToString());
        if (!Directory.Exists(csPath))
        {
            Directory.CreateDirectory(csPath);
        }

        return csPath;
    }

    private string GetSampleFilePath(string folder, NeuroComparison comparison)
    {
        // File.CreateText overwrites an existing file, so two comparisons whose samples share an
        // ObjectID leave only the later file.
        return Path.Combine(folder, comparison.NSample.ObjectID + ".ndat");
    }

    private bool SaveComparison(string folder, NeuroComparison comparison)
    {
        if (comparison == null)
        {
            return false;
        }

        // Each file has three parts in order: the result with one decimal, the cluster header,
        // then the cluster lines.
        using (StreamWriter outfile = File.CreateText(GetSampleFilePath(folder, comparison)))
        {
            outfile.WriteLine(comparison.Result.ToString("F1",CultureInfo.InvariantCulture));
            ObjectClusters oc = null;
            if (comparison.NSample is IndexClusters)
            {
                // Если у объекта индеские кластеры - то получаем из них кластеры объекта
                oc = ClusterBuilder.BuildObjectClusters(comparison.NSample as IndexClusters);
            }
            else
            {
                // A sample that is neither IndexClusters nor ObjectClusters yields null, and the
                // file then holds only the result and the header.
                oc = comparison.NSample as ObjectClusters;
            }

            WriteClusters(outfile, oc);
        }

        return true;
    }

    private void WriteClusters(StreamWriter writer, ObjectClusters clusters)
    {
        // The header is written before the null and empty checks, so every file has it even when
        // there are no clusters.
        writer.WriteLine(ClusterHeader);
        if (clusters == null || clusters.Clusters == null || clusters.Clusters.Count == 0)
        {
            return;
        }

        for (int i = clusters.Clusters.Count, ci = 0; ci < i; ci++)
        {
            string s = FormatClusterLine(clusters.Clusters[ci]);
            writer.WriteLine(s);
        }
    }
}
