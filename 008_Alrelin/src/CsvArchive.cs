using System;
using System.Text;
using System.Windows;
using Gardalor.Analysis.TrackerNS;
using System.IO;
using Gardalor;

/// <summary>
/// Класс для выгрузки разультатов подсчета в csv-файл
/// </summary>
public class CsvArchive
{
    /// <summary>
    /// Имя настройки экспорта результатов подсчета
    /// </summary>
    public static string TransactionExportName = "PcTransactionExport";

    /// <summary>
    /// Интерфейс для чтения конфигурации Alrelin серврера
    /// </summary>
    private readonly IPluginsConfigReader _configReader;

    /// <summary>
    /// The writer is inactive when there are no channel settings or no alerts. In that case
    /// RecordCounts does nothing and no file is created.
    /// </summary>
    private readonly bool _isActive;

    /// <summary>
    /// Время сохранения предыдущего события
    /// </summary>
    private DateTime _lastWriteTime;

    /// <summary>
    /// Общий для данного канала путь для сохранения
    /// </summary>
    private readonly string _filePath;

    /// <summary>
    /// Буфер для вывода данных
    /// </summary>
    private readonly StringBuilder _buffer;

    /// <summary>
    /// Интервал времени, через который буфер запишется в файл
    /// </summary>
    private static readonly TimeSpan _writeInterval = new TimeSpan(0, 0, 0, 10);

    /// <summary>
    /// Разделитель в csv
    /// </summary>
    private const char Separator = ';';

    private static readonly object _locker = new object();

    /// <summary>
    /// There is one writer per process. The settings passed by the first caller fix the output file
    /// for every later channel.
    /// </summary>
    private static CsvArchive _instance;


    public static CsvArchive Instance(IPluginsConfigReader pluginsConfigReader, ChannelSettings channelSettings)
    {
        if (_instance == null)
        {
            lock (_locker)
            {
                // The second check inside the lock keeps two threads from each creating an
                // instance.
                if (_instance == null)
                    _instance =
                        new CsvArchive(pluginsConfigReader, channelSettings);
            }
        }

        return _instance;
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="pluginsConfigReader">Чтение конфигурации</param>
    /// <param name="channelSettings">Настройки плагина</param>
    private CsvArchive(IPluginsConfigReader pluginsConfigReader, ChannelSettings channelSettings)
    {
        if (pluginsConfigReader == null)
        {
            throw new ArgumentNullException(nameof(pluginsConfigReader));
        }

        _configReader = pluginsConfigReader;

        if (channelSettings == null || channelSettings.Alerts.Count == 0)
        {
            _isActive = false;
        }
        else
        {
            _isActive = true;
            // Only the first alert's directory is used. CreateDirectory throws if the path is null
            // or invalid.
            var pathToSaveDir = channelSettings.Alerts[0].PathToSavedPCData;
            _lastWriteTime = DateTime.UtcNow;

            if (!Directory.Exists(pathToSaveDir))
            {
                Directory.CreateDirectory(pathToSaveDir);
            }

            // The file name contains the local start time with second precision, so each new
            // instance starts a fresh file.
            _filePath = Path.Combine(pathToSaveDir,
                $"PeopleCounting{$"{_lastWriteTime.ToLocalTime():ddMMyyyy#HH-mm-ss}"}.csv");
            _buffer = new StringBuilder();
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                lock (_locker)
                {
                    FlushBuffer();
                }
            };

            // The header is written only for a new file. An IOException is swallowed, leaving the
            // file without a header.
            if (!File.Exists(_filePath))
            {
                try
                {
                    using (var sw = new StreamWriter(_filePath, true, System.Text.Encoding.UTF8))
                    {
                        sw.WriteLine("Channel; TimeStamp; In; Out;");
                        sw.Close();
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }

    /// <summary>
    /// Добавляет результаты подсчета в буфер и периодически сбрасывает буфер в файл
    /// </summary>
    public void RecordCounts(long countIn, long countOut, Guid channelId, DateTime timestamp)
    {
        if (!_isActive)
            return;

        lock (_locker)
        {
            // Frames with no passages add no rows, but they can still trigger a flush.
            if (countIn != 0 || countOut != 0)
                AppendToBuffer(countIn, countOut, channelId, timestamp);

            // A flush happens only when a frame timestamp is more than 10 seconds past the last
            // write. Anything still in the buffer is written when the process exits.
            if (timestamp - _lastWriteTime > _writeInterval)
            {
                FlushBuffer();
                _lastWriteTime = timestamp;
            }
        }
    }

	private void FlushBuffer()
	{
		try
		{
			using (var sw = new StreamWriter(_filePath, true, System.Text.Encoding.UTF8))
			{
				sw.Write(_buffer.ToString());
				sw.Close();
				// The buffer is cleared only after a successful write. If writing fails, the rows
				// are kept for the next flush.
				_buffer.Clear();
			}
		}
		catch (IOException)
		{
		}
	}

    private void AppendToBuffer(long countIn, long countOut, Guid channelId, DateTime timestamp)
    {
        string name = GetChannelName(channelId);
        // Each passage becomes its own row. For example, countIn 3 gives three rows with In=1 and
        // Out=0.
        for (var i = 0; i < countIn; i++)
        {
            _buffer.Append(name);
            _buffer.Append(Separator);
            _buffer.Append(timestamp.ToString("dd'/'MM'/'yyyy HH:mm:ss"));
            _buffer.Append(Separator);
            _buffer.Append("1");
            _buffer.Append(Separator);
            _buffer.Append("0");
            _buffer.Append(Separator);
            _buffer.Append(Environment.NewLine);
        }

        for (var i = 0; i < countOut; i++)
        {
            _buffer.Append(name);
            _buffer.Append(Separator);
            _buffer.Append(timestamp.ToString("dd'/'MM'/'yyyy HH:mm:ss"));
            _buffer.Append(Separator);
            _buffer.Append("0");
            _buffer.Append(Separator);
            _buffer.Append("1");
            _buffer.Append(Separator);
            _buffer.Append(Environment.NewLine);
        }
    }

    private string GetChannelName(Guid channelId)
    {
        // If the channel is not found, the name field is left empty but the row is still written.
        IChannelDescription channel = _configReader.FindChannel(channelId);
        if (channel == null)
            return "";

        return channel.Name;
    }
}
