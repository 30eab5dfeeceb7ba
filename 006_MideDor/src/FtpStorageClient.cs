/*
 * Lists and downloads files on a camera's FTP server through FtpWebRequest. A static reference
 * count is kept per server URI, so every client for the same camera shares one lock object. Only
 * the last client to be disposed aborts its pending request. Each public call takes that shared
 * lock, builds a fresh request with MakeRequest and reads the reply inside nested using blocks.
 * Downloads go to a per-host folder under the system temp directory, which the constructor
 * creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Net;
using System.Threading;
using MideDor.DevCon.Panasonic.Models.SD;
using System.Globalization;

public class FtpStorageClient : IDisposable
{
  #region Константы
  private const string _caFtpRootDir = "PanasonicWearableStorage";
  #endregion

  #region Поля
  private readonly string _ftpServerUri;
  private readonly NetworkCredential _ftpCredential;
  /// <summary>
  /// These fields are overwritten on every call, and the request left here is what Dispose aborts.
  /// </summary>
  private FtpWebRequest _ftpRequest;
  private FtpWebResponse _ftpResponse;
  private Stream _ftpResponseStream;
  private readonly string _localTempRootDirectory;

  /// <summary>
  /// This buffer is reused by every DownloadFile call on this instance; the per-server lock keeps
  /// those calls from overlapping.
  /// </summary>
  private readonly byte[] _bufferBytes = new byte[1024 * 32];

  private bool  _disposedValue;
  #endregion

  #region Конструктор{и}/Деструктор
  public FtpStorageClient(NetworkCredential creds, string host, int port)
  {
    _ftpServerUri = FtpHelper.BuildBaseUrl(host, port);
    _ftpCredential = creds;

    //инкрементить пригодится, если на выходе камеры - два фермента
    lock (_incrementor)
    {
      // The first client for a URI creates an entry with count 1 and each later one increments it,
      // so two clients for one camera leave a count of 2.
      if (!_incrementor.ContainsKey(_ftpServerUri))
        _incrementor.Add(_ftpServerUri, new SomeWrapper());
      else
        _incrementor[_ftpServerUri].ReferenceCount++;
    }
    _localTempRootDirectory = Path.Combine(Path.GetTempPath(), _caFtpRootDir, FileNameHelper.RemoveInvalidCharacters(host));
    if (!Directory.Exists(_localTempRootDirectory))
      Directory.CreateDirectory(_localTempRootDirectory);     
  }
  #endregion


  #region Реализация IDisposable
  /// <summary>
  /// The finalizer runs only when Dispose was never called, and it logs any exception instead of
  /// letting it escape the finalizer thread.
  /// </summary>
  ~FtpStorageClient()
  {
    try
    {
      Dispose();
    }
    catch(Exception ex)
    {
      Logger.WriteExceptionInfo(ex, "{BED79758-81BF-492F-ABBE-F98959B7B2A5}");
    }
  }
  /// <summary>
  /// Адрес FTP-сервера камеры
  /// </summary>
  public string Host { get => _ftpServerUri; }

  private void MakeRequest(string uri)
  {
    _ftpRequest = (FtpWebRequest)WebRequest.Create(uri);
    _ftpRequest.Credentials = _ftpCredential;
    _ftpRequest.UseBinary = true;
    _ftpRequest.UsePassive = true;
    _ftpRequest.KeepAlive = true;
    _ftpRequest.Timeout = 15000;
    _ftpRequest.ReadWriteTimeout = 15000;
  }

  /// <summary>
  /// This throws KeyNotFoundException once the last client for this URI has been disposed and its
  /// entry removed.
  /// </summary>
  private SomeWrapper GetWrapper()
  {
    lock (_incrementor)
      return _incrementor[_ftpServerUri];
  }

  /// <summary>
  /// Список исходных файлов на камере по дате. В этом списке будут и файлы с состоянием камеры, и видео-файлы
  /// </summary>
  /// <param name="dateDirPath">Абсолютный путь к директории с записями (yyyy/MM/dd/files)</param>
  /// <returns></returns>
  public IEnumerable<string> ListFileNames(string dateDirPath)
  {
    // Locking the shared wrapper serializes FTP calls to one server across all client instances
    // for it.
    lock (GetWrapper())
    {
      MakeRequest($@"{_ftpServerUri}/{dateDirPath}");
      _ftpRequest.Method = "NLST";
      using (_ftpResponse = (FtpWebResponse)_ftpRequest.GetResponse())
      {
        using (_ftpResponseStream = _ftpResponse.GetResponseStream())
        {
          using (var reader = new StreamReader(_ftpResponseStream))
          {
            var fileList = new List<string>();
            while (!reader.EndOfStream)
            {
              fileList.Add(reader.ReadLine());
            }
            return fileList;
          }
        }
      }
    }
  }

  private string _composeRegex(DirectoryContentType dirContent)
  {
    // The pattern matches DOS-style LIST lines: a date, a time with an AM/PM suffix, then either
    // <DIR> or a digit size, then the name. Doubled braces escape the interpolation. For example,
    // "10-01-20  09:15AM  <DIR>  2020" yields the timestamp "10-01-20  09:15AM" and the name
    // "2020".
    return $@"(?<timestamp>\d{{1,2}}-\d{{1,2}}-\d{{1,2}}\s+\d{{1,2}}:\d{{1,2}}\w{{1,2}})\s+" +
      $@"{(dirContent == DirectoryContentType.Directory ? "<DIR>" : "\\d{1,}")}\s+" +
      $@"(?<name>\S{{1,}})";
  }


  public IEnumerable<Tuple<string, DateTime>> ListEntries(string dateDirPath, DirectoryContentType dirContent)
  {
    lock (GetWrapper())
    {
      MakeRequest($@"{_ftpServerUri}/{dateDirPath}");
      _ftpRequest.Method = "LIST";
      using (_ftpResponse = (FtpWebResponse)_ftpRequest.GetResponse())
      {
        using (_ftpResponseStream = _ftpResponse.GetResponseStream())
        {
          using (var reader = new StreamReader(_ftpResponseStream))
          {
            // Multiline lets each listing line match on its own, and lines of the other content
            // type are skipped because their middle token does not match.
            var rgx = new Regex(_composeRegex(dirContent), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
            var matches = rgx.Matches(reader.ReadToEnd());

            var fileList = new List<Tuple<string, DateTime>>();
            var ci = new CultureInfo("en-US");
            foreach (Match match in matches)
            {
              // Parsing with en-US reads the date as month-day-year with AM/PM whatever the
              // machine culture is. A stamp it cannot parse throws FormatException. The result is
              // marked Local for comparison with local bounds.
              var ts = Convert.ToDateTime(match.Groups["timestamp"].Value, ci);                
              fileList.Add(new Tuple<string, DateTime>(match.Groups["name"].Value, DateTime.SpecifyKind(ts, DateTimeKind.Local)));
            }
            // List.Sort is unstable, so entries with equal timestamps can come back in any order.
            fileList.Sort((x, y) => DateTime.Compare(x.Item2, y.Item2));
            return fileList;
          }
        }
      }
    }
  }

  /// <summary>
  /// Скачивание файла с камеры во временную директорию
  /// </summary>
  /// <param name="year">на 01.10.2020 совпадало с именем папки с датой</param>
  /// <param name="month">на 01.10.2020 совпадало с именем папки с датой</param>
  /// <param name="filename">Имя файла с расширением на камере</param>
  /// <returns>Путь к скачанному файлу</returns>
  public string DownloadFile(string year, string month, string filename)
  {
    lock (GetWrapper())
    {
      var relPath = $@"{year}/{month}/{filename}";
      MakeRequest($@"{_ftpServerUri}/{relPath}");
      _ftpRequest.Method = "RETR";
      using (_ftpResponse = (FtpWebResponse)_ftpRequest.GetResponse())
      {
        // The local folder is keyed by month only, so the same month of different years shares a
        // folder; random file names avoid collisions.
        var destLocalDirectory = Path.Combine(_localTempRootDirectory, month);
        if (!Directory.Exists(destLocalDirectory))
          Directory.CreateDirectory(destLocalDirectory);
        var destLocalPath = Path.Combine(destLocalDirectory, $"{Path.GetFileNameWithoutExtension(Path.GetRandomFileName())}.mp4");
        using (_ftpResponseStream = _ftpResponse.GetResponseStream())
        {
          using (var fileStream = File.Create(destLocalPath))
          {
            int readBytes = 0;
            // The loop copies in buffer-sized chunks until Read returns 0. If Read throws, the
            // partly written file stays on disk.
            while ((readBytes = _ftpResponseStream.Read(_bufferBytes, 0, _bufferBytes.Length)) > 0)
            {
              fileStream.Write(_bufferBytes, 0, readBytes);
            }
          }
        }
        return destLocalPath;
      }
    }
  }

  public void Dispose()
  {
    // Finalization is suppressed first so the finalizer never re-enters, and the flag turns
    // repeated calls into no-ops.
    GC.SuppressFinalize(this);
    if (_disposedValue)
      return;
    _disposedValue = true;

    var doCleanUp = false;
    lock (_incrementor)
    {
      var wrapper = _incrementor[_ftpServerUri];
      // Only the client that drops the count to zero removes the entry and aborts its own last
      // request.
      if (--wrapper.ReferenceCount == 0)
      {
        _incrementor.Remove(_ftpServerUri);
        doCleanUp = true;
      }
    }
    if (doCleanUp)
    {
      if (_ftpRequest != null)
      {
        _ftpRequest.Abort();
        _ftpRequest = null;
      }
    }
  }
  #endregion

  #region Вспомогательные методы
  /// <summary>
  /// This maps each server URI to its wrapper, which serves as both the reference count and the
  /// lock object; the dictionary itself is locked only for count changes and lookups.
  /// </summary>
  private static readonly Dictionary<string, SomeWrapper> _incrementor = new Dictionary<string, SomeWrapper>();
  /// <summary>
  /// Класс для динамичной смены правильного закрытия соединений. Потребность в классе сгенерирована наличием двух ферментов информации с одной камеры
  /// </summary>
  private class SomeWrapper
  {      
    /// <summary>
    /// The count starts at 1 because the wrapper is created by its first client.
    /// </summary>
    public int ReferenceCount = 1;

    public SomeWrapper()
    {

    }
  }
  #endregion
}
