using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Reflection;

/// <summary>
/// Класс для вывода логов.
/// </summary>
public class FileLogger
{
    #region const
    /// <summary>
    /// Pads the label to 13 characters, so entries line up as "label : value" on one line.
    /// </summary>
    const string EntryFormat = " {0,-13} : {1}\r\n";
    /// <summary>
    /// Same label padding, but the value starts on the next line, for multi-line text such as stack
    /// traces.
    /// </summary>
    const string BlockFormat = " {0,-13} : \r\n{1}";
    #endregion

    #region Singleton
    static readonly object SyncRoot = new object();
    /// <summary>
    /// Volatile lets the unlocked null checks in WriteEntry and ShutdownLogger see writes made by
    /// other threads.
    /// </summary>
    static volatile FileLogger _instance = null;
    #endregion

    #region События и делегаты

    /// <summary>
    /// Обработчик событий записи логов. Важно! Потоконебезопасный.
    /// </summary>
    /// <param name="message">Текст сообщения лога.</param>
    public delegate void LogMessageHandler(string message);

    /// <summary>
    /// Событие создания записи в логе.
    /// </summary>
    public static event FileLogger.LogMessageHandler MessageLogged;

    /// <summary>
    /// Генерация события создания записи в логе.
    /// </summary>
    /// <param name="message">Текст сообщения лога.</param>
    void RaiseMessageLogged(string message)
    {
        // Handlers run synchronously on the logging thread; any exception they throw is swallowed
        // by WriteEntry's catch.
        if (MessageLogged != null) MessageLogged(message);
    }
    #endregion События и делегаты

    #region Конструкторы и деструкторы
    /// <summary>
    /// Конструктор для создания нового экземпляра класса лога. Элемент синглетона.
    /// </summary>
    FileLogger()
    {

    }

    /// <summary>
    /// Освобождение экземпляра лога.
    /// </summary>
    void Release()
    {
    }
    #endregion

    #region Методы

    /// <summary>
    /// Дата сборки библиотеки.
    /// </summary>
    /// <remarks>Получается из версии.</remarks>
    static DateTime BuildDate
    {
        get
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            System.Version v = asm.GetName().Version;
            // The build date is 2000-01-01 plus the version's Build number in days, so Build 100
            // gives 2000-04-10.
            DateTime dt = new DateTime(2000, 1, 1);
            dt = dt.AddDays(v.Build);
            return dt;
        }
    }

    /// <summary>
    /// Формат текущего времени.
    /// </summary>
    /// <returns></returns>
    static string GetTimestamp()
    {
        return string.Format("{0:F}. Build : {1:D}", DateTime.Now, BuildDate);
    }

    /// <summary>
    /// Запись данных в лог.
    /// </summary>
    /// <param name="message">Данные для записи.</param>
    public static void LogInfo(string message)
    {
        WriteEntry(message, true);
    }


    /// <summary>
    /// Запись данных в лог в классическом ("нормальном") формате
    /// </summary>
    public static void LogPlain(string message)
    {
        WriteEntry(message, false);
    }

    /// <summary>
    /// Запись данных в лог.
    /// </summary>
    /// <param name="message">Данные для записи. Тип object, вызывается метод ToString.</param>
    public static void LogInfo(object message)
    {
        LogInfo(message.ToString());
    }

    /// <summary>  
    /// Запись данных в лог.  
    /// </summary>  
    /// <param name="message">Данные для записи.</param>  
    /// <param name="isShowStackTrace">Включить в запись текущий стек вызова.</param>  
    private static void WriteEntry(string message, bool isShowStackTrace)
    {
        try
        {
            FileLogger instance = _instance;
            if (instance == null)
            {
                lock (SyncRoot)
                {
                    // Second check under the lock, so two threads racing past the outer check
                    // still create only one instance.
                    if (_instance == null) _instance = new FileLogger();
                    instance = _instance;
                }
            }
            StringBuilder s = new StringBuilder();

            s.Append(string.Format(EntryFormat, "Log Entry", GetTimestamp()));
            s.Append(message);

            if (isShowStackTrace)
            {
                s.Append(Environment.NewLine);
                // The stack is captured here, so it includes the logger's own frames as well as
                // the caller's.
                s.Append(BuildStackTraceReport(null));
            }

            s.Append("\r\n----------------------");

            // Nothing is written to a file here; output reaches only MessageLogged subscribers,
            // and with none the entry is dropped.
            instance.RaiseMessageLogged(s.ToString());
        }
        catch
        {
        }
    }

    /// <summary>
    /// Запись исключения в лог.
    /// </summary>
    /// <param name="ex">Исключение.</param>
    /// <param name="message">Дополнительное сообщение.</param>
    public static void LogException(System.Exception ex, string message)
    {
        if (ex != null)
        {
            StringBuilder s = new StringBuilder();

            // Line breaks in the message become "; " so the text stays on the single padded entry
            // line.
            s.Append(string.Format(EntryFormat, "Исключение", ex.Message.Replace("\r\n", "; ")));
            s.Append(string.Format(EntryFormat, "Тип", ex.GetType()));

            if (message != null) s.Append(string.Format(EntryFormat, "Описание", message));

            s.Append(string.Format(BlockFormat, "Стек вызова", ex.StackTrace));

            // This passes false because the exception's own stack is already included above.
            WriteEntry(s.ToString(), false);
        }
        else
        {
            if (message != null)
            {
                // A null exception is still logged, with the current call stack showing where it
                // was caught.
                LogWithStackTrace(string.Format("Перехвачено исключение, равное null: {0}", message));
            }
            else
            {
                LogWithStackTrace("Перехвачено исключение, равное null");
            }
        }
    }

    /// <summary>
    /// Запись исключения в лог.
    /// </summary>
    /// <param name="ex">Исключение.</param>
    public static void LogException(System.Exception ex)
    {
        LogException(ex, null);
    }

    /// <summary>
    /// Генерация текущего стека выполнения.
    /// </summary>
    /// <param name="message">Дополнительное сообщения для вывода в лог.</param>
    /// <returns></returns>
    public static StringBuilder BuildStackTraceReport(string message)
    {
        StackTrace s = new StackTrace();
        StringBuilder b = new StringBuilder();
        if (message != null) b.Append(string.Format(EntryFormat, "Причина", message));

        b.Append(string.Format(BlockFormat, "Стек вызова", s));

        return b;
    }

    /// <summary>
    /// Запись в лог текущего стека вызова с указанием причины.
    /// </summary>
    /// <param name="reason">Причина, выводимая перед стеком вызова.</param>
    public static void LogWithStackTrace(string reason)
    {
        WriteEntry(BuildStackTraceReport(reason).ToString(), false);
    }

    /// <summary>
    /// Завершения работы с лог-файлом. Метод должен вызываться после выполнения всех задач, сопряженных с работой файла лога (в общем случае, при закрытии программы).
    /// </summary>
    public static void ShutdownLogger()
    {
        if (_instance != null)
        {
            // Double-checked like creation; the instance is recreated lazily by the next
            // WriteEntry after shutdown.
            lock (SyncRoot)
            {
                if (_instance != null)
                {
                    _instance.Release();
                    _instance = null;
                }
            }
        }
    }
    #endregion
}
