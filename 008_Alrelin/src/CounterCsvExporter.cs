/*
 * Turns people-counting in/out increments into CSV rows and appends them to a single file.
 * Instance builds one shared exporter from the first call's arguments. WriteCounters buffers one
 * row per counted unit under a static lock, and once a caller-supplied timestamp is more than ten
 * seconds past the last flush, it appends the buffer to the file. The exporter does nothing when
 * no channel settings or no alert settings are given.
 */
using System;
using System.IO;
using System.Text;
using Gardalor;
using Gardalor.Analysis.TrackerNS;

/// <summary>
/// Сохранение статистики в csv файлы.
/// </summary>
public class CounterCsvExporter
{
    public static string TransactionExportName = "PcTransactionExport";

    private static readonly TimeSpan FlushInterval = new TimeSpan(0, 0, 0, 10);  // Один раз в 10 секунд

    private readonly IPluginsConfigReader _configReader;
    private readonly bool _isEnabled;
    private DateTime _lastFlushTime;
    private readonly string _filePath;
    private readonly StringBuilder _buffer;

    private const char Separator = ';';
    private static readonly object _syncRoot = new object();

    /// <summary>
    /// Created once by Instance; later calls return it whatever arguments they pass.
    /// </summary>
    private static CounterCsvExporter _instance;

    /// <summary>
    /// Фабрика синглтонов.
    /// </summary>
    /// <param name="pluginsConfigReader">Интерфейс для получения тегов каналов.</param>
    /// <param name="channelSettings">
    /// Настройки конкретного канала
    /// (нам нужен путь к папке, где будет храниться файл со статистикой)
    /// </param>
    /// <returns>
    /// Существующий экземпляр или новый
    /// </returns>
    public static CounterCsvExporter Instance(IPluginsConfigReader pluginsConfigReader, ChannelSettings channelSettings)
    {
        // The outer check skips the lock once the instance exists; the inner check stops two
        // threads that both saw null from each building an exporter.
        if (_instance == null)
        {
            lock (_syncRoot)
            {
                if (_instance == null)
                    _instance = new CounterCsvExporter(pluginsConfigReader, channelSettings);
            }
        }

        return _instance;
    }

    private CounterCsvExporter(IPluginsConfigReader pluginsConfigReader, ChannelSettings channelSettings)
    {
        if (pluginsConfigReader == null) throw new ArgumentNullException("pluginsConfigReader");
        _configReader = pluginsConfigReader;

        
        // если канал есть, но детектора тревог нет - выходим
        if ((channelSettings == null) || (channelSettings.Alerts.Count == 0)) 
        {
            // When disabled, _filePath and _buffer stay null, and WriteCounters returns before
            // touching them.
            _isEnabled = false;
            return;
        }
        // если деткорт тревог есть - запускаем анализатор
        _isEnabled = true;


        // Only the first alert's folder is used.
        var path = channelSettings.Alerts[0].PathToSavedPCData;
        
        _lastFlushTime = DateTime.UtcNow;

        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

        // The name embeds the local creation time as day, month, year, '#', then
        // hours-minutes-seconds, so each exporter normally gets a fresh file and the header below
        // is written to it.
        _filePath = Path.Combine(path, "PeopleCounting" + _lastFlushTime.ToLocalTime().ToString("ddMMyyyy#HH-mm-ss") + ".csv");
        _buffer = new StringBuilder();
        // Создание файла и заголовка в случае его отсутствия
        if (!File.Exists(_filePath))
        {
            try
            {
                using (var writer = new StreamWriter(_filePath, true, Encoding.UTF8))
                {
                    writer.WriteLine("Channel; TimeStamp; In; Out;");
                    writer.Close();
                }
            }
            catch (IOException)
            {
            }
        }
    }

    public void WriteCounters(long inC, long outC, Guid chId, DateTime sessionDateTime)
    {
        if (!_isEnabled) return;      // есть параметры? если нет, то данные не обрабатываем
        
        // Подсчет...
        lock (_syncRoot)
        {
            // Rows are added only for non-zero counts, but the flush check still runs on every
            // call, so calls with zero counts can push out buffered rows.
            if (inC != 0 || outC != 0) // если счетчики не равны нулю - записываем в строку на выгряз
                AppendRows(inC, outC, chId, sessionDateTime);

            // если период выгрузки прошел - выгружаем в файл
            if ((sessionDateTime - _lastFlushTime) > FlushInterval) 
            {
                // Flushing happens only from calls here. The first check compares against the UTC
                // creation time, and later ones compare against the sessionDateTime that triggered
                // the previous flush.
                FlushBuffer();
                _lastFlushTime = sessionDateTime;
            }
        }
    }

    private void FlushBuffer()
    {
        try
        {
            // Opens in append mode each time. The buffer is cleared only after a successful write,
            // so rows survive an IOException and are written at the next flush.
            using (var writer = new StreamWriter(_filePath, true, Encoding.UTF8))
            {
                writer.Write(_buffer.ToString());
                writer.Close();
                _buffer.Clear();
            }
        }
        catch (System.IO.IOException)
        {
        }
    }

    private void AppendRows(long inC, long outC, Guid chId, DateTime sessionDateTime)
    {
        string chName = GetChannelName(chId);
        // One row per counted unit: inC = 2, outC = 1 gives two rows ending '1;0;' and one ending
        // '0;1;', all with the same timestamp. Zero or negative counts add no rows.
        for (int i = 0; i < inC; i++)
        {
            _buffer.Append(chName);  
            _buffer.Append(Separator);
            _buffer.Append(sessionDateTime.ToString("dd'/'MM'/'yyyy HH:mm:ss"));
            _buffer.Append(Separator);
            _buffer.Append("1");
            _buffer.Append(Separator);
            _buffer.Append("0");
            _buffer.Append(Separator);
            _buffer.Append(Environment.NewLine);
        }

        for (int i = 0; i < outC; i++)
        {
            _buffer.Append(chName);  
            _buffer.Append(Separator);
            _buffer.Append(sessionDateTime.ToString("dd'/'MM'/'yyyy HH:mm:ss"));
            _buffer.Append(Separator);
            _buffer.Append("0");
            _buffer.Append(Separator);
            _buffer.Append("1");
            _buffer.Append(Separator);
            _buffer.Append(Environment.NewLine);
        }
    }

    private string GetChannelName(Guid chId)
    {
        var ch = _configReader.FindChannel(chId);
        // An unknown channel id leaves the first column empty.
        if (ch == null) return "";
        return ch.Name;
    }
}
