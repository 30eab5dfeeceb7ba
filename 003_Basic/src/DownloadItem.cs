using System;

/// <summary>
/// Информация о скачиваемом файле
/// </summary>
public class DownloadItem
{
    /// <summary>
    /// Время в UTC, соответствующее началу данных в файле
    /// </summary>
    public DateTime StartTime { get; private set; }

    /// <summary>
    /// Время в UTC, соответствующее концу данных в файле
    /// </summary>
    public DateTime EndTime { get; private set; }

    /// <summary>
    /// Имя файла
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Размер файла в байтах
    /// </summary>
    public int SizeInBytes { get; private set; }

    /// <summary>
    /// A size of -1 (the default) turns off the short-download check in FileDownloader, since any
    /// non-empty download is at least that long.
    /// </summary>
    public DownloadItem(DateTime startTime, DateTime endTime, string name, int sizeInBytes = -1)
    {
        Name = name;
        EndTime = endTime;
        StartTime = startTime;
        SizeInBytes = sizeInBytes;
    }
}
