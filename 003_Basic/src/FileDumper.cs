/*
 * Writes diagnostic dump files for device streams while the process-wide static Enabled flag is
 * true. A DumpWriter opens a .src and a .res file for its dump name when it is constructed and
 * appends length-prefixed binary records to them, adding a .meta file on first use.
 * DeviceDumpWriter hands out these writers through DumpCache, which keeps one writer per
 * path-plus-name key until ClearAll disposes them. WriteCameraInfo sets the static DumpPath and
 * writes the XML and text description files, and DumpParserInfo later writes into that same
 * folder. Calls to members marked Conditional("DUMP") are removed from any calling code compiled
 * without DUMP defined.
 */
using Gardalor;
using Gardalor.Config;
using Basic.Data;
using Basic.Network;
using Basic.Parsing.TransportLevel;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

public class DeviceDumpWriter : DumpWriter
{
    public const string HelperTypeName = "Helper";
    public const string VideoPayloadProcessorName = "VideoPayloadProcessor";
    public const string ParserParametersName = "ParserParameters";
    public const string DeviceInfoFileName = "DeviceInfo.txt";

    /// <summary>
    /// Returns, through ref, the cached writer for dumpPath + dumpName and creates it on first use
    /// even while Enabled is false, in which case the writer has no files; when the call is
    /// compiled out, dumper keeps its old value.
    /// </summary>
    [Conditional("DUMP")]
    public static void DumpDeviceInfo(string dumpPath, string dumpName, ref DeviceDumpWriter dumper)
    {
        var cs = new
        {
            dumpPath,
            dumpName
        };
        {
            var p = cs.dumpPath + cs.dumpName;
            dumper = DumpCache.GetOrCreate<DeviceDumpWriter>(p, () => new DeviceDumpWriter(cs.dumpPath, cs.dumpName));
        }
    }

    [Conditional("DUMP")]
    public static void DumpDeviceInfo(string dumpPath, ParserType parserType, ref DeviceDumpWriter dumper)
    {
        var cs = new
        {
            dumpPath,
            parserType
        };
        {
            // Concatenation uses the enum's ToString, so this key matches the one the string
            // overload builds for the same path and parserType.ToString(), and both overloads
            // return the same cached writer.
            var p = cs.dumpPath + cs.parserType;
            dumper = DumpCache.GetOrCreate<DeviceDumpWriter>(p, () => new DeviceDumpWriter(cs.dumpPath, cs.parserType));
        }
    }

    public DeviceDumpWriter(string dumpPath, string dumpName)
        : base(dumpPath, dumpName)
    {
    }

    protected DeviceDumpWriter(string dumpPath, ParserType parserType)
        : base(dumpPath, parserType.ToString())
    {
    }

    /// <summary>
    /// Runs in every build because it is not conditional. It points the shared static DumpPath at
    /// deviceDumpDir\&lt;stream type&gt;\&lt;format name&gt;\Sample, writes SubStreamInfo.xml
    /// there, and writes or replaces DeviceInfo.txt directly in deviceDumpDir.
    /// </summary>
    public static void WriteCameraInfo(string deviceDumpDir, Guid devTypeId, StreamTypes streamType, VideoStreamFormats streamFormat, string brandName, string fullModelName, string firmware, string fullComment)
    {
        if (!Enabled)
            return;
        DumpPath = Path.Combine(CreateFullDumpPath(deviceDumpDir, streamType, streamFormat), "Sample");
        // An existing Sample folder is emptied rather than recreated, so only this call's files
        // remain in it.
        if (!Directory.Exists(DumpPath))
            Directory.CreateDirectory(DumpPath);
        else
            IoHelper.ClearFolder(DumpPath);
        using (FileStream stmSti = File.Create(Path.Combine(DumpPath, "SubStreamInfo.xml")))
        {
            var x = new XmlSerializer(typeof(SubStreamInfo));
            x.Serialize(stmSti, new SubStreamInfo(streamType, streamFormat));
        }
        // Each line is "Label: value" followed by CRLF. Model, firmware and comment fall back to
        // None when they are null or empty, but brandName is written as given, so a null brand
        // leaves nothing after "Brand: ". The date is UTC.
        string DEVICE_ID_STRING = "DeviceId" + ": " + devTypeId + "\r\n";
        string BRAND_STRING = "Brand" + ": " + brandName + "\r\n";
        string MODEL_STRING = "Model" + ": " + GetNotNull(fullModelName) + "\r\n";
        string SELECTED_MODEL_STRING = "SelectedModel" + ": " + ModelNameCache.GetModelName(devTypeId) + "\r\n";
        string FIRMWARE = "FirmwareVersion" + ": " + GetNotNull(firmware) + "\r\n";
        string DATE_STRING = "Date" + ": " + string.Format("{0:dd.MM.yyyy_HH.mm.ss}", DateTime.UtcNow) + "\r\n";
        string COMMENT_STRING = "Comment" + ": " + GetNotNull(fullComment) + "\r\n";
        string path = Path.Combine(deviceDumpDir, DeviceInfoFileName);
        string deviceInfo = DEVICE_ID_STRING +
                      BRAND_STRING +
                      MODEL_STRING +
                      SELECTED_MODEL_STRING +
                      FIRMWARE +
                      DATE_STRING +
                      COMMENT_STRING;
        File.WriteAllText(path, deviceInfo);
    }

    /// <summary>
    /// Writes into the static DumpPath, so WriteCameraInfo must have set that path first; if
    /// DumpPath is still null, Path.Combine throws ArgumentNullException.
    /// </summary>
    [Conditional("DUMP")]
    private void DumpParserInfo(ParserType parserType)
    {
        if (!Enabled)
            return;
        using (FileStream stmSti = File.Create(Path.Combine(DumpPath, "ParserInfo.xml")))
        {
            var x = new XmlSerializer(typeof(ParserType));
            x.Serialize(stmSti, parserType);
        }
    }

    private static string GetNotNull(string str_)
    {
        return String.IsNullOrEmpty(str_) ? "None" : str_;
    }

    /// <summary>
    /// Builds deviceDumpPath\&lt;StreamTypes name&gt;\&lt;VideoFormatNames.GetString result&gt;;
    /// WriteCameraInfo appends Sample to this path.
    /// </summary>
    public static string CreateFullDumpPath(string deviceDumpPath, StreamTypes selectedStreamType, VideoStreamFormats streamFormat)
    {
        return Path.Combine(deviceDumpPath, selectedStreamType.ToString(), VideoFormatNames.GetString(streamFormat));
    }
}

/// <summary>
/// Base writer that keeps .src, .res and an optional .meta file per dump name; every member but
/// Dispose returns early while Enabled is false.
/// </summary>
public class DumpWriter : IDisposable
{
    private static bool _helper_enabled = false;

    public const string DeviceIdLabel = "DeviceId";
    public const string BrandLabel = "Brand";
    public const string ModelLabel = "Model";
    public const string SelectedModelLabel = "SelectedModel";
    public const string FirmwareVersionLabel = "FirmwareVersion";
    public const string DATE_STRING = "Date";
    public const string CommentLabel = "Comment";

    public const int RESERVE_SIZE = 30000;/*KB*/
    private static string _helper_dump_path;

    private string _src_dump_name;
    private string _src_dump_path;
    private Stream _src_file;
    private Stream _res_file;
    private Stream _meta_file;
    private bool _alreadyDisposed;

    public static bool Enabled
    {
        get
        {
            return _helper_enabled;
        }

        set
        {
            _helper_enabled = value;
        }
    }

    public DumpWriter(string dumpPath, string dumpName)
    {
        SetCurrentDir(dumpPath, dumpName);
    }

    /// <summary>
    /// Creates or truncates &lt;dumpName&gt;.src and &lt;dumpName&gt;.res in dumpPath. The files
    /// exist only if Enabled was true when this ran. A null dumpPath skips opening without an
    /// error, while a non-null path with a null name throws.
    /// </summary>
    protected void SetCurrentDir(string dumpPath, string dumpName)
    {
        if (!Enabled)
            return;
        if (dumpPath != null)
        {
            if (dumpName == null)
            {
                throw new ArgumentNullException("dumpName");
            }
            _src_dump_path = dumpPath;
            _src_dump_name = dumpName;
            string fileName = string.Format("{0}.src", dumpName);
            _src_file = File.Create(Path.Combine(dumpPath, fileName));
            string resultFileName = string.Format("{0}.res", dumpName);
            _res_file = File.Create(Path.Combine(dumpPath, resultFileName));
        }
    }

    [Conditional("DUMP")]
    public void WriteData(ByteDataChunk bytes, bool useLengthPrefix = true)
    {
        if (!Enabled)
            return;
    }

    /// <summary>
    /// Appends to .src. When useLengthPrefix is true it first writes size as a 4-byte int in
    /// BitConverter's platform byte order, then size bytes from offset. Example: size 5 writes 9
    /// bytes, 4 of prefix and 5 of data.
    /// </summary>
    [Conditional("DUMP")]
    public void WriteData(byte[] bytes, int offset, int size, bool useLengthPrefix = true)
    {
        if (!Enabled)
            return;
        if (useLengthPrefix)
        {
            byte[] ARRAY_SIZE = BitConverter.GetBytes(size);
            _src_file.Write(ARRAY_SIZE, 0, ARRAY_SIZE.Length);
        }
        _src_file.Write(bytes, offset, size);
    }

    [Conditional("DUMP")]
    public void WriteRaw(ByteDataChunk bytes)
    {
        if (!Enabled)
            return;
    }

    /// <summary>
    /// Uses the same record layout as WriteData but writes into .res, and the length prefix is
    /// always written.
    /// </summary>
    [Conditional("DUMP")]
    public void WriteRaw(byte[] bytes, int offset, int size)
    {
        if (!Enabled)
            return;
        byte[] ARRAY_SIZE = BitConverter.GetBytes(size);
        _res_file.Write(ARRAY_SIZE, 0, ARRAY_SIZE.Length);
        _res_file.Write(bytes, offset, size);
    }

    [Conditional("DUMP")]
    public void WriteRaw(IReferencedBytes cmdBody)
    {
        if (!Enabled)
            return;
    }

    [Conditional("DUMP")]
    public void WriteMeta(ByteDataChunk bytes)
    {
        if (!Enabled)
            return;
    }

    /// <summary>
    /// Creates &lt;name&gt;.meta beside the .src file on the first call, then appends
    /// length-prefixed records.
    /// </summary>
    [Conditional("DUMP")]
    public void WriteMeta(byte[] bytes, int offset, int size)
    {
        if (!Enabled)
            return;
        if (_meta_file == null)
        {
            string fileName = string.Format("{0}.meta", _src_dump_name);
            _meta_file = File.Create(Path.Combine(_src_dump_path, fileName));
        }
        byte[] arrSizeBytes = BitConverter.GetBytes(size);
        _meta_file.Write(arrSizeBytes, 0, arrSizeBytes.Length);
        _meta_file.Write(bytes, offset, size);
    }

    [Conditional("DUMP")]
    public void WriteMeta(bool value)
    {
        if (!Enabled)
            return;
        byte[] bytes = BitConverter.GetBytes(value);
    }

    /// <summary>
    /// The caller owns the flag. The object is written to &lt;name&gt;.xml using its runtime type
    /// only while the flag is false, and the flag is set only after serialization succeeds, so a
    /// failed write is retried on the next call. A null obj throws at GetType.
    /// </summary>
    [Conditional("DUMP")]
    public void SerializeOnce(object obj, ref bool alreadyWritten)
    {
        if (!Enabled)
            return;
        if (!alreadyWritten)
        {
            string fileName = String.Format("{0}.xml", _src_dump_name);
            using (FileStream fs = File.Create(Path.Combine(_src_dump_path, fileName)))
            {
                XmlSerializer xs = new XmlSerializer(obj.GetType());
                xs.Serialize(fs, obj);
            }
            alreadyWritten = true;
        }
    }

    /// <summary>
    /// Returns early while Enabled is false and no file is open; open files are closed even after
    /// dumping is turned off.
    /// </summary>
    public void Dispose()
    {
        if (!Enabled && _src_file == null && _res_file == null && _meta_file == null)
            return;
        // Stops repeated Dispose calls from touching the streams again.
        if (_alreadyDisposed)
        {
            return;
        }
        _alreadyDisposed = true;
        // Closing errors are logged instead of thrown.
        try
        {
            if (_src_file != null)
                _src_file.Dispose();
            if (_res_file != null)
                _res_file.Dispose();
            if (_meta_file != null)
                _meta_file.Dispose();
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка закрытия файла");
        }
    }

    /// <summary>
    /// This path is static, so every writer in the process shares it; WriteCameraInfo sets it.
    /// </summary>
    public static string DumpPath
    {
        get
        {
            return _helper_dump_path;
        }

        set
        {
            _helper_dump_path = value;
        }
    }

    /// <summary>
    /// Creates or truncates filePath, then copies from the stream's current position in 10240-byte
    /// reads until at least count bytes have been read. If the stream ends first, force returns and
    /// leaves the partial file; otherwise EndOfStreamException is thrown. This method ignores
    /// Enabled and does not close the stream.
    /// </summary>
    public static void CopyStreamToFile(string filePath, Stream stream, int count, bool force = false)
    {
        using (FileStream fs = File.Create(filePath))
        {
            byte[] buffer = new byte[10240];
            int offset = 0;
            while (offset < count)
            {
                int readed = stream.Read(buffer, 0, buffer.Length);
                if (readed == 0)
                {
                    if (force)
                        return;
                    throw new EndOfStreamException("Достигнут конец потока при попытке записи дампа в файл");
                }
                offset += readed;
                fs.Write(buffer, 0, readed);
            }
        }
    }
}

public static class DumpCache
{
    private static readonly ConcurrentDictionary<string, DumpWriter> OBJECTS
        = new ConcurrentDictionary<string, DumpWriter>();

    /// <summary>
    /// Loops until a writer is found under name_. On a miss it builds one with createFunc_. If
    /// another thread added its writer first, the new one is disposed and the next pass returns the
    /// stored one, so every caller for a key gets the same instance. The cast throws
    /// InvalidCastException if the stored writer is not a T0.
    /// </summary>
    public static T0 GetOrCreate<T0>(string name_, Func<T0> createFunc_) where T0 : DumpWriter
    {
        DumpWriter disposable = null;
        bool ready = false;

        while (!ready)
        {
            ready = OBJECTS.TryGetValue(name_, out disposable);

            if (!ready)
            {
                disposable = createFunc_();

                if (!OBJECTS.TryAdd(name_, disposable))
                    disposable.Dispose();
            }
        }

        return (T0)disposable;
    }

    /// <summary>
    /// Disposes each cached writer before emptying the dictionary so that their files are closed;
    /// later GetOrCreate calls build new writers.
    /// </summary>
    public static void ClearAll()
    {
        foreach (var disposable in OBJECTS.Values)
        {
            disposable.Dispose();
        }

        OBJECTS.Clear();
    }
}

/// <summary>
/// Written to SubStreamInfo.xml by WriteCameraInfo. XmlSerializer needs the public parameterless
/// constructor and the read/write properties to write this type and read it back.
/// </summary>
public class SubStreamInfo
{
    private StreamTypes _streamType;
    private string _name;

    public StreamTypes StreamType
    {
        get
        {
            return _streamType;
        }

        set
        {
            _streamType = value;
        }
    }

    public VideoStreamFormats StreamFormat { get; set; }

    public string Name
    {
        get
        {
            return _name;
        }

        set
        {
            _name = value;
        }
    }

    public SubStreamInfo()
    {
    }

    public SubStreamInfo(StreamTypes streamType, VideoStreamFormats streamFormat)
    {
        StreamType = streamType;
        StreamFormat = streamFormat;
    }
}
