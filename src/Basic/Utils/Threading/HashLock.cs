using System;
using System.Collections.Generic;
using System.Threading;


namespace Basic.Utils.Threading
{
  /// <summary>
  /// Предоставляет возможность лочить доступ к ресурсу по ключу соответствующему самому ресурсу.
  /// Т.е. если ресурс это строка "resource" - то можно стронуть поток таким образом:
  /// using(var resourceLock = new HashLock{string}("resource"))
  /// {
  /// заблоченный код
  /// }
  /// <remarks>
  /// блокированию подвержен только код с таким же ключом 
  /// </remarks> 
  /// </summary>
  public class HashLock<T> : IDisposable
  {
    /// <summary>
    /// Хранит объекты, используемые в методе Monitor.Enter()
    /// </summary>
    private static readonly Dictionary<T, object> HashesMap = new Dictionary<T, object>();
    /// <summary>
    /// Объект синхронизации
    /// </summary>
    private readonly object _lockObj;
    /// <summary>
    /// Показывает с помощью метода Monitor.Enter() был ли захвачен мютекс для дальнейшего высвобождения
    /// </summary>
    private bool _isEntered;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="key">Ключ указываемый для работы с мютексом</param>
    /// если мютекс с таким ключом ранее не использовался то создаётся новый
    /// <remarks>
    /// Консольная программа никогда не закончит выполняться, если в потоке есть незавершённая блокировка.
    /// </remarks>
    public HashLock(T key)
    {
      // Each key gets one lock object. Entries are never removed, so the map grows with every
      // distinct key.
      lock (HashesMap)
      {
        if (!HashesMap.TryGetValue(key, out _lockObj))
        {
          _lockObj = new Object();
          HashesMap.Add(key, _lockObj);
        }
      }
      // The monitor is entered outside the map lock, so waiting on one key does not block other
      // keys. Monitor is re-entrant on the same thread.
      Monitor.Enter(_lockObj);
      _isEntered = true;
    }

    /// <summary>
    /// Exceptions are caught because one escaping a finalizer ends the process.
    /// </summary>
    ~HashLock()
    {
      try
      {
        Dispose();
      }
      catch (Exception e)
      {
        LogFacade.LogExceptionMessage(e, "{2E981642-AD45-4789-B1E4-123FAFDE3889}");
      }
    }

    /// <summary>
    /// Высвобождает мютекс
    /// </summary>
    public void Dispose()
    {
      // The flag makes repeated Dispose calls harmless. Monitor.Exit must run on the thread that
      // entered.
      if (_isEntered)
      {
        _isEntered = false;
        Monitor.Exit(_lockObj);
      }
    }

  } //EndClass
} //EndNamespace
