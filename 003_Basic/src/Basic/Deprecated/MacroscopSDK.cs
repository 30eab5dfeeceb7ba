using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Basic.Deprecated.SharedPlace;
using Basic.Parsing.TransportLevel;

#region RangeMapper

/// <summary>
/// Класс для нормирования диапазонов.
/// </summary>
[Obsolete("Устарело от 01.10.2014. Следует использовать RangeNormalization")]
public static class RangeMapper
{
    /// <summary>
    /// Приводит координату точки в соотвествии с заданными диапозонами.
    /// Например нам нужно получить координату по горизонтали на изображении,
    /// размером 320х240 в соотвествии с размерностью нашего экрана 1680х1050
    /// </summary>
    /// <param name="value">Координата, которую необходимо перевести в соотвествии с заданными диапозонами (горизонтальная или вертикальная координаиа)</param>
    /// <param name="sourceMin">Минимальное значение диапозона</param>
    /// <param name="sourceMax">Максимальное значение диапозона</param>
    /// <param name="targetMin">Минимальное значение итогового диапазона</param>
    /// <param name="targetMax">Максимальное значение итогового диапазона</param>
    /// <param name="preserveSign">Учитывать ли знак координаты</param>
    /// <returns>Координата, приведенная к нужному диапазону</returns>
    public static int MapRange(int value, int sourceMin, int sourceMax, int targetMin, int targetMax, bool preserveSign = false)
    {
        // The result is scaled from [sourceMin, sourceMax] to [targetMin, targetMax]. For example,
        // the horizontal coordinate 160 in a 320-pixel image (0..320) mapped to 0..1680 gives 160
        // * 1680 / 320 = 840.
        var current = value;
        // With preserveSign, the magnitude is mapped and the sign is put back afterwards. So -160
        // maps like 160, giving 840, and then becomes -840. The sign is taken from the original
        // value, not from the absolute value.
        if (preserveSign)
        {
            current = Math.Abs(current);
        }
        // The product (current - sourceMin) * (targetMax - targetMin) is computed in int before
        // the cast to double. Math.Round uses banker's rounding here, so an exact 2.5 becomes 2
        // and 3.5 becomes 4.
        int result = (int)Math.Round((((double)((current - sourceMin) * (targetMax - targetMin))) / (sourceMax - sourceMin)) + targetMin);
        if (preserveSign)
        {
            // Math.Sign returns 0 for a zero value, so a zero input always yields 0 in this mode,
            // even when targetMin is not zero.
            result *= Math.Sign(value);
        }
        return result;
    }
}
#endregion

#region Obsolete
/// <summary>
/// Представляет из себя обертку над потоком. При работе со стримом нужно использовать lock(this.SyncRoot)
/// </summary>
[Obsolete("Устарело от 01.10.2014")]
public class StreamHolder
{
    /// <summary>
    /// Поток
    /// </summary>
    public System.IO.Stream BaseStream;

    /// <summary>
    /// Объект, механизм синхронизации. Используется для блокирующих конструкций.
    /// Example:lock (this.SyncRoot)
    /// {
    /// следующие операторы;
    /// }
    /// </summary>
    public object SyncRoot;

    /// <summary>
    /// Конструктор класса. Создает объект механизма синхронизации.
    /// </summary>
    /// <param name="stream">Поток</param>
    public StreamHolder(System.IO.Stream stream)
    {
        BaseStream = stream;
        // Each holder gets its own lock object. Every caller that touches BaseStream must lock on
        // this same SyncRoot for the lock to serialise access.
        SyncRoot = new object();
    }
}
#endregion

#region Basic.Deprecated
namespace Basic.Deprecated
    {
        /// <summary>
        /// Предоставляет возможность разделения потоков по определенному ключу.
        /// Использовать следует при необходимости направления потока определенному объекту.
        /// Объекты сравниваются по ключу, являющемуся типичным словарным.
        /// В случае, если объект Subscriber добавился перед Provider, то Subscriber получит поток, редиректно направленный Provider.
        /// <b>Также следует учитывать, что класс static, поэтому при необходимости вы можете блокировать работу по определенному потоку.</b>
        /// При этом следует учитывать, что контроллеры обновления блокировок могут работать по своему принципу на ссылке на объект типа потока.
        /// </summary>
        [Obsolete("Следует использовать SafeSharedPlace")]
        public static class SubStreamExchangePlace<T, R>
        {
            /// <summary>
            /// Удаляет объект из коллекции, если такой объект уже существует в коллекции
            /// </summary>
            /// <param name="key">Ключ объекта</param>
            /// <returns>Успешно ли прошло удаление</returns>
            public static bool RemoveIfExists(T key)
            {
                // The dictionary itself is the lock object, and it is shared across all callers
                // with the same T and R. Each generic pair of T and R gets its own static
                // dictionary.
                lock (items)
                {
                    // The check and the removal happen under one lock, so two concurrent callers
                    // cannot both get true for the same key.
                    if (items.ContainsKey(key))
                    {
                        items.Remove(key);
                        return true;
                    }

                    return false;
                }
            }

            /// <summary>
            /// Проверяет наличие в буфере объекта.
            /// </summary>
            /// <param name="key">Ключ объекта</param>
            /// <returns>Содержится ли обектив буфере</returns>
            public static bool ContainsItem(T key)
            {
                lock (items)
                {
                    return items.ContainsKey(key);
                }
            }

            /// <summary>
            /// Добавляет объект в буфер, если такого объекта еще нет в буфере
            /// </summary>
            /// <param name="key">Ключ объекта</param>
            /// <param name="item">Объект</param>
            /// <returns>Успех операции</returns>
            public static bool AddIfNotExists(T key, R item)
            {
                lock (items)
                {
                    // The check and the add happen under one lock. Of several concurrent callers
                    // with the same key, only the first gets true and the later ones leave the
                    // stored item unchanged.
                    if (!items.ContainsKey(key))
                    {
                        items.Add(key, item);
                        return true;
                    }

                    return false;
                }
            }

            /// <summary>
            /// Проверяет наличие в буфере, если он есть - возвращает его
            /// </summary>
            /// <param name="key">Ключ объекта</param>
            /// <returns>Найденный объект</returns>
            public static R GetItem(T key)
            {
                lock (items)
                {
                    R item;
                    if (items.TryGetValue(key, out item))
                    {
                        return item;
                    }

                    // A missing key and a key stored with a default value both return default(R),
                    // so a caller cannot tell them apart here.
                    return default(R);
                }
            }

            /// <summary>
            /// Словарь объектов
            /// </summary>
            public static Dictionary<T, R> items = new Dictionary<T, R>();
        }
    }

#endregion

#region Basic.Deprecated
namespace Basic.Deprecated
    {
        /// <summary>
        /// Предоставляет возможность разделения потоков по определенному ключу.
        /// Использовать следует при необходимости направления потока определенному объекту.
        /// Объекты сравниваются по ключу, являющемуся типичным словарным.
        /// В случае, если объект Subscriber добавился перед Provider, то Subscriber получит поток, редиректно направленный Provider.
        /// <b>Также следует учитывать, что класс NONstatic, поэтому при необходимости вы можете блокировать работу по определенному потоку.</b>
        /// При этом следует учитывать, что контроллеры обновления блокировок могут работать по своему принципу на ссылке на объект типа потока.
        /// </summary>
        [Obsolete("Следует использовать SafeSharedPlace")]
        public class SubStreamExchangePlaceNonStatic<T, R>
        {
            /// <summary>
            /// Удаляет объект из коллекции, если такой объект уже существует в коллекции
            /// </summary>
            /// <param name="key">Ключ объекта</param>
            /// <returns>Успешно ли прошло удаление</returns>
            public bool RemoveIfExists(T key)
            {
                // The lock is per instance. Two instances keep separate dictionaries and do not
                // block each other.
                lock (items)
                {
                    if (items.ContainsKey(key))
                    {
                        items.Remove(key);
                        return true;
                    }

                    return false;
                }
            }

            /// <summary>
            /// Проверяет наличие в буфере объекта.
            /// </summary>
            /// <param name="key">Ключ объекта</param>
            /// <returns>Содержится ли обектив буфере</returns>
            public bool ContainsItem(T key)
            {
                lock (items)
                {
                    return items.ContainsKey(key);
                }
            }

            /// <summary>
            /// Добавляет объект в буфер, если такого объекта еще нет в буфере
            /// </summary>
            /// <param name="key">Ключ объекта</param>
            /// <param name="item">Объект</param>
            /// <returns>Успех операции</returns>
            public bool AddIfNotExists(T key, R item)
            {
                lock (items)
                {
                    // As in the static variant, the check and the add are one atomic step under
                    // the instance lock, and a duplicate key returns false instead of throwing.
                    if (!items.ContainsKey(key))
                    {
                        items.Add(key, item);
                        return true;
                    }

                    return false;
                }
            }

            /// <summary>
            /// Проверяет наличие в буфере, если он есть - возвращает его
            /// </summary>
            /// <param name="key">Ключ объекта</param>
            /// <returns>Найденный объект</returns>
            public R GetItem(T key)
            {
                lock (items)
                {
                    R item;
                    if (items.TryGetValue(key, out item))
                    {
                        return item;
                    }

                    // A missing key returns default(R), which is null for reference types.
                    return default(R);
                }
            }

            /// <summary>
            /// Словарь объектов
            /// </summary>
            public Dictionary<T, R> items = new Dictionary<T, R>();
        }
    }

#endregion

#region Basic.Deprecated.obsolete20110929
/// <summary>
/// Класс, позволяющий
/// обмениватьсья информацией через объекты, расположенные в разных
/// местах программы сразу из нескольких потоков
/// (то есть принимать в несколько мест один объект).
/// </summary>
[Obsolete("Давно устарело, для совместимости", false)]
public class LegacyObjectStore
{
    private Dictionary<string, object> items = new Dictionary<string, object>();

    #region Main functions

    /// <summary>
    /// Удаляет объект из коллекции, если такой объект уже
    /// существует в коллекции.
    /// </summary>
    /// <param name="key">Ключ объекта.</param>
    /// <returns>
    /// Успешно ли прошло удаление.
    /// </returns>
    public bool RemoveItem(string key)
    {
        // All members lock on the private dictionary, so the operations on one store are
        // serialised against each other.
        lock (items)
        {
            if (items.ContainsKey(key))
            {
                items.Remove(key);
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Проверяет наличие в буфере объекта.
    /// </summary>
    /// <param name="key">Ключ объекта.</param>
    /// <returns>
    /// Содержится ли обектив буфере.
    /// </returns>
    public bool ContainsItem(string key)
    {
        lock (items)
        {
            return items.ContainsKey(key);
        }
    }

    /// <summary>
    /// Добавляет объект в буфер, если такого объекта
    /// еще нет в буфере.
    /// </summary>
    /// <param name="key">Ключ объекта.</param>
    /// <param name="value">Объект.</param>
    /// <returns>
    /// Успех операции.
    /// </returns>
    public bool TryAddItem(string key, object value)
    {
        lock (items)
        {
            // An existing key keeps its first value. A second add with the same key returns false
            // and does not replace the value.
            if (!items.ContainsKey(key))
            {
                items.Add(key, value);
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Проверяет наличие в буфере,
    /// если он есть - возвращает его,
    /// иначе возвращает null.
    /// </summary>
    /// <param name="key">Ключ объекта.</param>
    /// <returns>
    /// Найденный объект.
    /// </returns>
    public object GetItem(string key)
    {
        lock (items)
        {
            if (items.ContainsKey(key))
            {
                return items[key];
            }
            // A missing key and a key stored with a null value both return null.
            return null;
        }
    }

    #endregion
}
#endregion

#region Basic.Deprecated.SharedPlace
namespace Basic.Deprecated.SharedPlace
    {
        /// <summary>
        /// Представляет класс, обеспечивающий контроль доступа к разделяемым ресурсам.
        /// Более подробную информацию о принципах работы с классом можно получить в документе CommunicationChannel_и_Plusgate_задача_о_параллельных_запросах.doc
        /// </summary>
        /// <typeparam name="TKey">Тип ключа.</typeparam>
        /// <typeparam name="TValue">Тип значения. Обязательно наследование класса от object. (только классы, пока что)</typeparam>
        [Obsolete("Устарело от 01.10.2014. Следует использовать SubStream для расшаривания ресурсов между различными контроллерами и другими сущностями")]
        public class SharedDictionary<TKey, TValue> where TValue : class
        {
            /// <summary>
            /// Конструктор по умолчанию. Создает объект класса <see cref="SharedDictionary&lt;TKey, TValue&gt;"/>.
            /// </summary>
            public SharedDictionary()
            {
                // A key can be present with a null entry. ClearItem leaves such entries behind,
                // and CheckKeyAndAddItIfNotExists replaces them with a fresh item.
                InnerDictionary = new Dictionary<TKey, SharedDictionaryItem<TValue>>();
            }

            /// <summary>
            /// Внутренний словарь элементов. 
            /// </summary>
            protected readonly Dictionary<TKey, SharedDictionaryItem<TValue>> InnerDictionary;

            /// <summary>
            /// Объект синхронизации, обеспечивающий контроль доступа к внутренним полям объекта.
            /// </summary>
            protected readonly object DictionaryAccessLocker = new object();


            /// <summary>
            /// Возвращает или задает значение элемента, расположенного под указанным ключом.
            /// </summary>
            /// <param name="key">Ключ элемента, к которому нужно получить доступ. </param>
            /// <returns>Значение. Если элемент по указанному ключу в данный перед этим не был добавлен, то данный метод добавит этот элемент с этим ключом и заданным значением.</returns>
            public virtual TValue this[TKey key]
            {
                get { return GetValue(key); }
                set { SetValue(key, value); }
            }

            /// <summary>
            /// Возвращает значение, расположенное по заданному ключу.
            /// Если значения еще не было записано в хранилище, то данный метод блокирует поток выполнения до тех пор, пока какой-либо другой поток
            /// не запишет значение по этому ключу, или возникнет тайм аут (см. параметр timeoutMs)
            /// </summary>
            /// <param name="key">Ключ.</param>
            /// <param name="timeoutMs">Время ожидания, по истечению которого метод вернет null. (по умолчанию 15 сек.)</param>
            /// <returns>Значение, расположенное по заданному ключу. Если значения по какой-то причине нет и не будет, то метод вернет null.</returns>
            public TValue GetValue(TKey key, int timeoutMs = 15000)
            {
                try
                {
                    SharedDictionaryItem<TValue> sdi;

                    lock (DictionaryAccessLocker)
                    {
                        // A reader on an unknown key creates an empty item first, so a later
                        // SetValue on the same key fills the item this reader waits on.
                        CheckKeyAndAddItIfNotExists(key);

                        // The item reference is taken under the dictionary lock, but the wait
                        // below happens outside it. This way writers can still reach the
                        // dictionary while readers block.
                        sdi = InnerDictionary[key];
                    }

                    if (sdi == null)
                    {
                        return null;

                    }

                    // The return value of WaitOne is ignored. After a timeout, Value is read
                    // anyway and is null unless a value arrived in the meantime.
                    sdi.ExistEvent.WaitOne(timeoutMs);

                    return sdi.Value;
                }
                catch (ThreadAbortException)
                {
                    // Thread abort and interrupt are rethrown so that they are not logged and
                    // turned into a null result like other exceptions.
                    throw;
                }
                catch (ThreadInterruptedException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    LogFacade.LogExceptionMessage(ex, "{BF10C80B-9EA1-4C4C-9069-ECFF6D595461}");
                    return null;
                }
            }

            /// <summary>
            /// Задает значение, расположенное по заданному ключу.
            /// </summary>
            /// <param name="key">Ключ.</param>
            /// <param name="value">Значение.</param>
            /// <remarks>Если эту функцию вызывать раньше, чем вызвать функцию получения значения по ключу, то ожидание вызвавшего функцию
            /// получения значения по ключу будет завершено, если результат работы данной функции не null.
            /// </remarks>
            public void SetValue(TKey key, TValue value)
            {
                lock (DictionaryAccessLocker)
                {
                    CheckKeyAndAddItIfNotExists(key);

                    // Setting a non-null value signals the item's event and releases every waiting
                    // reader. Setting null resets the event, so new readers block again.
                    InnerDictionary[key].Value = value;
                }
            }

            /// <summary>
            /// Помечает указанный ключ, как отсутствующий.
            /// </summary>
            /// <param name="key">Ключ, значение которого необходимо пометить, как отсутствующее.</param>
            public void ClearItem(TKey key)
            {
                lock (DictionaryAccessLocker)
                {
                    // The key stays in the dictionary with a null entry, and the next access
                    // creates a new item for it. Readers already waiting hold the old item and its
                    // event, and a value set later goes to the new item, not to them.
                    InnerDictionary[key] = null;
                }
            }

            /// <summary>
            /// Проверяет наличие ключа в хранилище. Если ключа не существует или связанное с ключом значение равно null, то метод добавляет
            /// в хранилище или задает соответственно для этого ключа элемент, хранящий значение.
            /// </summary>
            /// <param name="key">Ключ.</param>
            protected void CheckKeyAndAddItIfNotExists(TKey key)
            {
                // The caller must hold DictionaryAccessLocker, because this method reads and
                // writes InnerDictionary without locking.
                if (!InnerDictionary.ContainsKey(key))
                {
                    InnerDictionary.Add(key, new SharedDictionaryItem<TValue>());
                }
                else
                {
                    if (InnerDictionary[key] == null)
                    {
                        InnerDictionary[key] = new SharedDictionaryItem<TValue>();
                    }
                }
            }
        }
    }

#endregion

#region Basic.Deprecated.SharedPlace
namespace Basic.Deprecated.SharedPlace
    {
        /// <summary>
        /// Представляет элемент хранилища.
        /// </summary>
        /// <typeparam name="TValue">Тип значения.</typeparam>
        [Obsolete("Устарело от 01.10.2014. Следует использовать SubStream для расшаривания ресурсов между различными контроллерами и другими сущностями")]
        public class SharedDictionaryItem<TValue> where TValue : class
        {
            /// <summary>
            /// Объект синхронизации, обеспечивающий контроль доступа внутренним полям объекта.
            /// </summary>
            private readonly object _itemFieldsAccessLocker = new object();

            /// <summary>
            /// Объект <see cref="ManualResetEvent"/> контроля возникновения или исчезновения значения объекта <see cref="_itemValue"/>
            /// </summary>
            private readonly ManualResetEvent _existsEvent = new ManualResetEvent(false);

            /// <summary>
            /// Событие, сигнализирующее о возникновении или исчезновении значения элемента.
            /// </summary>
            public ManualResetEvent ExistEvent
            {
                get { return _existsEvent; }
            }

            /// <summary>
            /// Хранимое значение.
            /// </summary>
            private TValue _itemValue;

            /// <summary>
            /// Возвращает или задает хранимое значение.
            /// </summary>
            public TValue Value
            {
                get
                {
                    // Reads and writes of the value share one lock with the event update. A reader
                    // never sees a value that disagrees with the event state set in the same step.
                    lock (_itemFieldsAccessLocker)
                    {
                        return _itemValue;
                    }
                }
                set
                {
                    lock (_itemFieldsAccessLocker)
                    {
                        _itemValue = value;

                        // The event tracks whether a value is present: it is signalled for a
                        // non-null value and reset for null.
                        if (_itemValue != null)
                        {
                            _existsEvent.Set();
                        }
                        else
                        {
                            _existsEvent.Reset();
                        }
                    }
                }
            }
        }
    }

#endregion

#region Basic.Deprecated.obsolete20110929
// The key of the SharedPlace dictionaries below; in their namespace, apart from the global StreamKey struct (097).
namespace Basic.Deprecated.SharedPlace
{
/// <summary>
/// Класс StreamKey, позволяющий
/// использовать несколько ключей вместо одного
/// для SubStreamExchangePlace. Среди нескольких ключей
/// можно искать подходящий ресурс или наоборот.
/// </summary>
[Obsolete("Устарело от 01.10.2014. Следует использовать SubStream для расшаривания ресурсов между различными контроллерами и другими сущностями")]
public class StreamKey
{
    #region OldKeyFields

    /// <summary>
    /// ID источника, к которому подключается канал.
    /// </summary>
    public readonly Guid ChannelId;

    /// <summary>
    /// Хэш устройства, к которому подключается канал.
    /// </summary>
    public readonly string Address = String.Empty;

    /// <summary>
    /// Тип подключаемого ресурса. (Канал или
    /// другое устройство)
    /// </summary>
    public readonly Gardalor.StreamTypes StreamType;


    #endregion

    /// <summary>
    /// Конструктор класса по хэшу устройства.
    /// </summary>
    /// <param name="addressHash">Хэш устройства,
    /// к которому подключается канал.</param>
    public StreamKey(string addressHash)
    {
        // Only the address is set, so ChannelId stays Guid.Empty and StreamType keeps its default.
        // These defaults take part in Equals and GetHashCode.
        Address = addressHash;
    }

    public StreamKey(Guid channelId)
    {
        // Address keeps its String.Empty initialiser here, so GetHashCode can use it.
        ChannelId = channelId;
    }

    /// <summary>
    /// Конструктор класса по ID источника,
    /// к которому подключен этот канал.
    /// </summary>
    /// <param name="channelId">ID источника,
    /// к которому подключается канал.</param>
    /// <param name="streamType">Тип подключаемого ресурса.</param>
    public StreamKey(Guid channelId, Gardalor.StreamTypes streamType)
    {
        ChannelId = channelId;
        StreamType = streamType;
    }

    /// <summary>
    /// Конструктор класса по хэшу устройства.
    /// </summary>
    /// <param name="addressHash">Хэш устройства,
    /// к которому подключается канал.</param>
    /// <param name="streamType">Тип подключаемого ресурса.</param>
    public StreamKey(string addressHash, Gardalor.StreamTypes streamType)
    {
        Address = addressHash;
        StreamType = streamType;
    }

    /// <summary>
    /// Переопределение метода сравнения.
    /// Класс считается равным, если совпадают его
    /// типы, ID и Хэш.
    /// </summary>
    /// <param name="obj">Объект, с которым надо
    /// выполнить сравнение.</param>
    /// <returns>Равен ли объект этому объекту.</returns>
    public override bool Equals(Object obj)
    {
        StreamKey that = obj as StreamKey;

        if (that == null)
        {
            return false;
        }

        // All three fields must match for two keys to be equal. This agrees with GetHashCode,
        // which combines the same three fields.
        return this.ChannelId == that.ChannelId
               && this.Address == that.Address
               && this.StreamType == that.StreamType;
    }

    /// <summary>
    /// Метод сравнения для определения равенства между
    /// ключами. Собственный метод сравнения переменной KeyFieldType позволяет
    /// выбирать поля, по которым надо сравнивать ключи.
    /// (<see cref="Equals(object)"/>)
    /// <para>
    /// Также скомбинированы ключи.
    /// </para>
    /// </summary>
    /// <param name="obj">Объект, с которым надо
    /// выполнить сравнение.</param>
    /// <param name="keyFieldType">Ключ (<see cref="SharedDictionaryKeyFieldType"/>),
    /// определяемый типами полей, которые надо сравнивать объектам.
    /// </param>
    /// <returns>Равен ли объект этому объекту.</returns>
    public bool Matches(Object obj, SharedDictionaryKeyFieldType keyFieldType)
    {
        StreamKey that = obj as StreamKey;

        if (that == null)
        {
            return false;
        }

        // A set flag means that field is not compared and counts as matching. A cleared flag
        // requires equality. With no flags set, this is the same as Equals, and with all three
        // flags set, any StreamKey matches.
        if (keyFieldType.HasFlag(SharedDictionaryKeyFieldType.ChannelId) || this.ChannelId == that.ChannelId)
        {
            if (keyFieldType.HasFlag(SharedDictionaryKeyFieldType.AdressHash) || this.Address == that.Address)
            {
                return keyFieldType.HasFlag(SharedDictionaryKeyFieldType.StreamType) || this.StreamType == that.StreamType;
            }
        }
        return false;
    }

    /// <summary>
    /// Переопределение метода GetHashCode. Хэш не
    /// должен быть равен или сходен у объектов разных типов.
    /// Будет считать XOR Hashкодов от ID, хэша устройства
    /// и типа.
    /// </summary>
    /// <returns>XOR хэшкодов переменных</returns>
    public override int GetHashCode()
    {
        // Не должен совпадать или быть сходным у разных объектов
        return StreamType.GetHashCode() ^
               ChannelId.GetHashCode() ^
               Address.GetHashCode();
    }
}
}
#endregion

#region Basic.Deprecated.SharedPlace
namespace Basic.Deprecated.SharedPlace
    {
        /// <summary>
        /// Класс предоставляет доступ коллекции, обеспечивающей между потоками доступ к общему ресурсу.
        /// </summary>
        [Obsolete("Устарело от 01.10.2014. Следует использовать SubStream для расшаривания ресурсов между различными контроллерами и другими сущностями")]
        public static class SharedPlace<TKey, TValue> where TValue : class
        {
            /// <summary>
            /// Коллекция, представляющая реализацию контроля доступа классов, обеспечивающих доступ к общальному ресросу.
            /// </summary>
            public static SharedDictionary<TKey, TValue> SafeContainer { get; private set; }

            /// <summary>
            /// Статический конструктор.
            /// </summary>
            static SharedPlace()
            {
                // The static constructor runs once for each TKey and TValue pair, so each pair
                // shares a single container across the process.
                SafeContainer = new SharedDictionary<TKey, TValue>();
            }
        }
    }

#endregion

#region Basic.Deprecated.SharedPlace
namespace Basic.Deprecated.SharedPlace
    {
        /// <summary>
        /// Класс, представляющий унифицированный доступ к объектам, использующий надежный ключ StreamKey.
        /// </summary>
        /// <typeparam name="TValue">Тип значения.</typeparam>
        [Obsolete("Устарело от 01.10.2014. Следует использовать SubStream для расшаривания ресурсов между различными контроллерами и другими сущностями")]
        public static class ValidatedSharedPlace<TValue> where TValue : class
        {
            /// <summary>
            /// Коллекция, представляющая реализацию контроля доступа классов, обеспечивающих доступ к общальному ресросу.
            /// </summary>
            public static ValidatedSharedDictionary<TValue> SafeContainer { get; private set; }

            /// <summary>
            /// Статический конструктор.
            /// </summary>
            static ValidatedSharedPlace()
            {
                SafeContainer = new ValidatedSharedDictionary<TValue>();
            }
        }
    }

#endregion

#region Basic.Deprecated.SharedPlace
namespace Basic.Deprecated.SharedPlace
    {
        /// <summary>
        /// Класс, представляющий SharedPlace, использующий надежный ключ StreamKey
        /// </summary>
        /// <typeparam name="TValue">Тип значения.</typeparam>
        [Obsolete("Устарело от 01.10.2014. Следует использовать SubStream для расшаривания ресурсов между различными контроллерами и другими сущностями")]
        public class ValidatedSharedDictionary<TValue> : SharedDictionary<StreamKey, TValue> where TValue : class
        {
            /// <summary>
            /// Получить объект, расположенный по ключу <see cref="StreamKey"/>.
            /// Со включенной возможностью комбинирования ключа. (см. <see cref="StreamKey.Matches(object,SharedDictionaryKeyFieldType)"/>).
            /// Сравнение ключей аналогично <see cref="StreamKey.Matches(object,SharedDictionaryKeyFieldType)"/>
            /// </summary>
            /// <param name="key">Новый ключ</param>
            /// <param name="keyFieldType">Ключ, определяемый типами полей, которые надо сравнивать объектам.</param>
            /// <param name="timeoutMs">Время ожидания обработки получения значения.</param>
            /// <returns>Значенияе по этому ключу.</returns>
            public virtual TValue GetValidValue(StreamKey key, SharedDictionaryKeyFieldType keyFieldType, int timeoutMs = 15000)
            {
                var itemsList = new List<SharedDictionaryItem<TValue>>();
                var waitHandlesList = new List<WaitHandle>();

                lock (DictionaryAccessLocker)
                {
                    // The requested key is added first, so its own item is always among the
                    // candidates and is signalled when a value is later set under that exact key.
                    CheckKeyAndAddItIfNotExists(key);
                    itemsList.Add(InnerDictionary[key]);
                    waitHandlesList.Add(InnerDictionary[key].ExistEvent);

                    foreach (var kvp in InnerDictionary)
                    {
                        // Entries cleared by ClearItem hold null and are skipped. The order of
                        // itemsList and waitHandlesList is kept identical, so the index from
                        // WaitAny selects the matching item.
                        if (kvp.Key.Matches(key, keyFieldType) && kvp.Value != null && !kvp.Key.Equals(key) && waitHandlesList.Count < 64)
                        {
                            itemsList.Add(kvp.Value);
                            waitHandlesList.Add(kvp.Value.ExistEvent);
                        }
                    }
                }

                // WaitAny returns the index of a signalled handle. When several are signalled, it
                // returns the lowest index, which follows the order the handles were added in.
                int idx = WaitHandle.WaitAny(waitHandlesList.ToArray(), timeoutMs);

                // 0x102 is the value of WaitHandle.WaitTimeout.
                if (idx == 0x102) // WaitTimeout
                {
                    return null;
                }

                var sdi = itemsList[idx];

                if (sdi == null)
                {
                    return null;
                }

                // The value is read after the wait, outside any lock. If it was set back to null
                // in between, null is returned.
                return sdi.Value;
            }
        }
    }

#endregion

#region PlusGateDB

#region Helpers
/// <summary>
/// Счетчик пакетов, приходящих с сетевого потока (RtpPackets). Собирает статистику размеров пакетов за интервал.
/// </summary>
internal class SampleStatistics
{
    /// <summary>
    /// Отметка начала текущего интервала, по истечении которого отправляется сообщение о состоянии трафика.
    /// </summary>
    private int? lastTick;

    /// <summary>
    /// Средний размер пакета.
    /// </summary>
    public int Mean
    {
        get { return mean; }
        private set
        {
            mean = value;
        }
    }
    private int mean;

    /// <summary>
    /// Максимальный размер пакета.
    /// </summary>
    public int Maximum
    {
        get { return maximum; }
        private set
        {
            maximum = value;
        }
    }
    private int maximum;

    /// <summary>
    /// Минимально размер пакета.
    /// </summary>
    public int Minimum
    {
        get { return minimum; }
        private set
        {
            minimum = value;
        }
    }
    private int minimum;

    /// <summary>
    /// Среднее абсолютное отклонение размеров пакетов от среднего размера.
    /// </summary>
    public int MeanAbsDeviation
    {
        get { return meanAbsDeviation; }
        private set
        {
            meanAbsDeviation = value;
        }
    }
    private int meanAbsDeviation;


    /// <summary>
    /// Общее количество полученных пакетов за время между вызовами сообщений.
    /// </summary>
    public int SampleCount
    {
        get { return sampleCount; }
        private set
        {
            sampleCount = value;
        }
    }
    private int sampleCount;

    /// <summary>
    /// Количество пакетов, размер которых превышает 90% от максимального размера.
    /// </summary>
    public int AboveThresholdCount
    {
        get { return aboveThresholdCount; }
        private set
        {
            aboveThresholdCount = value;
        }
    }
    private int aboveThresholdCount;

    /// <summary>
    /// Отношение кол-ва пакетов с аномально большим размером (см <see cref="AboveThresholdCount"/>)
    /// к времени прошедшем между вызовами событий. (пакет/секунда)
    /// </summary>
    public int PerSecondRate
    {
        get { return perSecondRate; }
        private set
        {
            perSecondRate = value;
        }
    }
    private int perSecondRate;

    /// <summary>
    /// Интервал между оповещениями о состоянии трафика RTP потока.(Задается при создании объекта)
    /// </summary>
    public int WindowMs { get { return intervalMs; } }

    /// <summary>
    /// Интервал между оповещениями о состоянии трафика RTP потока.
    /// </summary>
    private readonly int intervalMs;

    /// <summary>
    /// Здесь будут храниться размеры пакетов.
    /// </summary>
    private readonly List<double> totalPackageSizes = new List<double>();

    /// <summary>
    /// Конструктор класса, получает интервал между оповещениями о состоянии трафика RTP потока.
    /// </summary>
    /// <param name="intervalMs">Интервал между сообщениями.</param>
    public SampleStatistics(int intervalMs = 5000)
    {
        this.intervalMs = intervalMs;
    }

    /// <summary>
    /// Добавляем новый пакет (точнее, его размер)
    /// </summary>
    /// <param name="packageSize">Размер пакета.</param>
    public void AddSample(double packageSize)
    {
        // The sample is stored before the interval check, so the sample that closes an interval is
        // counted in that interval. This also means the list is never empty when the statistics
        // are computed.
        totalPackageSizes.Add(packageSize);

        // Если интервал истек, подводим итоги и начинаем новый интервал.
        if (TickTimeout.ExpireAndRestart(ref lastTick, intervalMs, false))
        {
            UpdateStatistics();
        }
    }

    /// <summary>
    /// Получить текущее состояние трафика потока.
    /// </summary>
    private void UpdateStatistics()
    {
        // Забираем состояние трафика 
        SampleCount = totalPackageSizes.Count;
        // Mean must be set before MeanAbsDeviation, because AbsOfDeltaWithMiddleValue reads Mean.
        // For sizes 100, 200 and 300, the mean is 200 and the deviation is (100 + 0 + 100) / 3 =
        // 66 after truncation.
        Mean = (int)totalPackageSizes.Average();
        Maximum = (int)totalPackageSizes.Max();
        Minimum = (int)totalPackageSizes.Min();
        MeanAbsDeviation = (int)totalPackageSizes.Select(AbsOfDeltaWithMiddleValue).Average();
        // The threshold is 90% of the truncated maximum. With a maximum of 300, it is 270, so in
        // the example above only 300 counts and AboveThresholdCount is 1.
        var threshold = Maximum * 0.9;
        AboveThresholdCount = totalPackageSizes.Count(size => size > threshold);
        // The count is scaled to one second with integer division. With the default 5000 ms,
        // 1 packet gives 0 per second and 12 packets give 2.
        PerSecondRate = (int)(AboveThresholdCount * 1000L / Math.Max(intervalMs, 1));

        // The list is cleared after all values are computed, so each interval starts from an empty
        // list. The values published through the properties stay unchanged until the next interval
        // ends.
        totalPackageSizes.Clear();

        // The event is raised on the thread that called AddSample, after the properties have been
        // updated.
        OnStatisticsUpdated();
    }

    /// <summary>
    /// Событие, возникающее при обновлении трафика RTP потока.
    /// </summary>
    public event EventHandler StatisticsUpdated;

    /// <summary>
    /// Вызывает событие <see cref="StatisticsUpdated"/>.
    /// </summary>
    protected virtual void OnStatisticsUpdated()
    {
        // The delegate is copied to a local before the null check, so a handler removed between
        // the check and the call cannot cause a null invocation.
        EventHandler handler = StatisticsUpdated;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Возвращает модуль отклонения размера пакета от среднего размера.
    /// </summary>
    /// <param name="anyNumber">Размер пакета.</param>
    /// <returns>Модуль отклонения.</returns>
    private double AbsOfDeltaWithMiddleValue(double anyNumber)
    {
        // This reads the truncated integer Mean, not the exact average.
        return Math.Abs(anyNumber - Mean);
    }
}
#endregion
#endregion

#region Helpers

#region FeatureFlags
public partial class FeatureFlags
{
    // IsEnabled: 013_CommonTools/src/FeatureFlags.cs (the same flag, always false)
    /// <summary>
    /// Static ctor.
    /// </summary>
    static FeatureFlags()
    {
    }
}
#endregion
#endregion

public static class ParserRegistry
{
    /// <summary>
    /// Нужно засетить все типы парсеров. Эту таблицу нужно загружать один раз в app либы и рефферить ее из разных объектов. (в конфиге)
    /// </summary>
    public static ParserTypeMap ParserTypesTable { get; private set; }

    static ParserRegistry()
    {
        // The table is filled once in the static constructor, before the first access to
        // ParserTypesTable.
        ParserTypesTable = new ParserTypeMap();
        ParserTypesTable.Register(ParserType.SingleParserV3, typeof(CustomStreamParser));
        ParserTypesTable.Register(ParserType.RtpParser, typeof(RtpParserSettings));
        ParserTypesTable.Register(ParserType.PatternParser, typeof(PatternParser3));
        ParserTypesTable.Register(ParserType.HttpPayloadParser, typeof(ParserConfigurationStore));
    }
}

public class ParserTypeMap
{
    readonly Dictionary<ParserType, Type> table = new Dictionary<ParserType, Type>();

    public Type this[ParserType parserType]
    {
        // The indexer throws KeyNotFoundException for a parser type that was never registered.
        get { return table[parserType]; }
    }


    public void Register(ParserType parserType, Type type)
    {
        // Dictionary.Add throws on a duplicate key, so each parser type can be registered only
        // once.
        table.Add(parserType, type);
    }
}
