using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using Gardalor.IpDevices.NetworkPorts;
using MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp;

/// <summary>
/// Представляет Идентификатор Объекта.
/// </summary>
/// <remarks>
/// Реализует принятый формат, где первый подидентификатор задаётся формулой:
/// subId = firstSubId * 40 + secondSubId. Дальнейшая сериализация подидентификаторов выполняется согласно спецификации BER
/// </remarks>
public class ObjectIdentifier : IComparable<ObjectIdentifier>
{
    private List<uint> _subIds;

    #region Constructors

    /// <summary>
    /// Создаёт идентификатор объекта из строкового представления.
    /// </summary>
    /// <param name="dotDelimetedNotation"></param>
    /// <remarks>
    /// Строка должна быть вида 1.2.3.4.5 
    /// </remarks>
    public ObjectIdentifier(string dotDelimetedNotation)
    {
        var textEntries = dotDelimetedNotation.Split(new[] { '.' });
        // Convert.ToUInt32 throws FormatException on an empty entry, such as from "1..2" or a
        // trailing dot, and OverflowException on values above uint.MaxValue.
        var subIdentifiers = textEntries.Select(textEntry => Convert.ToUInt32(textEntry)).ToList();
        _subIds = subIdentifiers;
    }

    public ObjectIdentifier(byte[] data, int offset, int cnt)
    {
        Decode(data, offset, cnt);
    }

    #endregion Constructors

    #region Public methods

    /// <summary>
    /// Представляет данный идентификатор как массив байт в соответствии с принятым форматом
    /// </summary>
    /// <returns></returns>
    public byte[] Encode()
    {
        var serialized = new List<byte>();
        // первый подидентификатор всегда присутствует,
        // задаётся формулой  first * 40 + second
        serialized.Add((byte)(_subIds[0] * 40 + _subIds[1]));

        foreach (var subId in _subIds.Skip(2))
        {
            // Values below 0x80 fit in one byte with the high bit clear, which is the same result
            // EncodeSubIdentifier would give.
            if (subId < 0x80)
                serialized.Add((byte)subId);
            else
            {
                var serializedSubId = EncodeSubIdentifier(subId);
                serialized.AddRange(serializedSubId);
            }
        }

        return serialized.ToArray();
    }

    private void Decode(byte[] data, int offset, int cnt)
    {
        var result = new List<uint>();
        // первый подидентификатор всегда присутствует,
        // задаётся формулой first * 40 + second
        var first = Math.Min(data[offset] / 40u, 2u);
        result.Add(first);
        result.Add(data[offset] - first * 40);

        for (int n = offset + 1; n < offset + cnt; n++)
        {
            uint subId = data[n];
            if (0x80 <= subId)
                subId = DecodeSubIdentifier(data, n, out n);
            result.Add(subId);
        }
        _subIds = result;
    }

    public bool IsPrefixOf(ObjectIdentifier other)
    {
        var result = false;
        // Returns true when every sub-identifier of other matches the leading ones of this
        // identifier. For example, this = 1.3.6.1.2 and other = 1.3.6 gives true, and an equal
        // pair also gives true.
        if (other._subIds.Count <= _subIds.Count)
        {
            result = _subIds.Take(other._subIds.Count).SequenceEqual(other._subIds);
        }
        return result;
    }

    public int CompareTo(ObjectIdentifier other)
    {
        // Compares sub-identifiers in order as numbers, not as text, so 1.3.10 sorts after 1.3.9.
        var minSubCount = Math.Min(_subIds.Count, other._subIds.Count);
        for (var i = 0; i < minSubCount; i++)
        {
            if (_subIds[i] < other._subIds[i])
                return -1;
            if (_subIds[i] > other._subIds[i])
                return 1;
        }

        // When one identifier is a prefix of the other, the shorter one sorts first, so 1.3.6
        // comes before 1.3.6.1.
        if (_subIds.Count < other._subIds.Count)
        {
            return -1;
        }
        if (_subIds.Count >
            other._subIds.Count)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Возвращает представление идентификатора объекта в формате:
    /// X.X.X.X.X
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        // Needs at least one sub-identifier; an empty list throws here.
        var result = new StringBuilder(string.Format("{0}", _subIds[0]));
        foreach (var id in _subIds.Skip(1))
        {
            result.Append(string.Format(".{0}", id));
        }
        return result.ToString();
    }
    #endregion Public methods

    #region Helper methods
    private static IEnumerable<byte> EncodeSubIdentifier(uint value)
    {
        var result = new List<byte>();
        do
        {
            byte current = (byte)(value & 0x7F);
            current = (byte)(current | 0x80);
            result.Add(current);
            value >>= 7;
        }
        while (value != 0);

        // Bytes are collected least significant first, all with the high bit set; clearing it on
        // the first one and then reversing puts the only cleared bit on the last byte. Example:
        // 300 gives 0x82 0x2C.
        result[0] = (byte)(result[0] & 0x7F);
        result.Reverse();
        return result.ToArray();
    }

    /// <summary>
    /// Десериализует значение подидентификатора
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="offset"></param>
    /// <param name="lastByteIndex"></param>
    /// <returns></returns>
    /// <remarks>
    /// Согласно спецификации для получения значения необходимо из каждого байта удалить старший бит.
    /// При этом старший бит в байте означает что в потоке есть ещё байты продолжения( обратный порядок)
    /// относящиеся к данному подидентификатору.
    /// </remarks>
    private static uint DecodeSubIdentifier(IList<byte> buffer, int offset, out int lastByteIndex)
    {
        uint result = 0;
        var current = offset;
        bool mostSignificantBitSet;
        do
        {
            result <<= 7;
            // Each byte adds its low seven bits to the value built so far. Example: 0x82 0x2C
            // gives (2 << 7) + 0x2C = 300, and lastByteIndex points at 0x2C.
            result += (uint)(buffer[current] & 0x7F);
            mostSignificantBitSet = buffer[current++] >= 0x80;
        } while (mostSignificantBitSet);
        lastByteIndex = current - 1;
        return result;
    }
    #endregion Helper methods
}//ObjectId

/// <summary>
/// Представляет поле сообщения в формате согласно спецификации BER.
/// </summary>
public class TlvField
{
    private byte[] _encodedContent;
    private byte[] _encodedField;
    private readonly IMessageFieldVisitor _content;

    public TlvField(IMessageFieldVisitor content)
    {
        _content = content;
    }

    public IMessageFieldVisitor Content
    {
        get { return _content; }
    }

    /// <summary>
    /// Возвращает длину закодированного поля в байтах.
    /// </summary>
    /// <returns></returns>
    public int GetEncodedLength()
    {
        // _encodedField is set only by Encode or Decode, so one of them must run before this is
        // called.
        return _encodedField.Length;
    }

    /// <summary>
    /// Сериализует поле: код типа, длина и содержимое.
    /// </summary>
    /// <returns></returns>
    public byte[] Encode()
    {
        _encodedContent = Content.Serialize();
        var lengthBytes = EncodeLength();
        var lengthAndContent = ByteArrayJoiner.Concat2(lengthBytes, _encodedContent);
        var totalLength = 1 + lengthBytes.Length + _encodedContent.Length;
        _encodedField = new byte[totalLength];
        _encodedField[0] = Content.ContentCode;
        Buffer.BlockCopy(lengthAndContent, 0, _encodedField, 1, lengthAndContent.Length);
        return _encodedField;
    }

    /// <summary>
    /// Десериализует поле начиная с заданной позиции.
    /// </summary>
    /// <param name="bytes">Сериализованное представление поля</param>
    /// <param name="startPosition">Позиция начала поля в потоке</param>
    public void Decode(byte[] bytes, int startPosition)
    {
        var typeCode = bytes[startPosition];
        if (!Content.IsMatching(typeCode))
            throw new SerializationException("An error occurred during deserialization of message field. Type code is wrong.");
        int contentStart;
        var contentLength = DecodeLength(bytes, startPosition + 1, out contentStart);
        // The bound is written as a subtraction so that contentStart + contentLength cannot
        // overflow int for lengths close to int.MaxValue.
        if (contentLength < 0 || contentStart > bytes.Length || contentLength > bytes.Length - contentStart)
            throw new SerializationException("An error occurred during deserialization of message field. Field length is wrong.");
        Content.Deserialize(bytes, contentStart, contentLength);
        _encodedContent = new byte[contentLength];
        Buffer.BlockCopy(bytes, contentStart, _encodedContent, 0, contentLength);
        var totalLength = contentStart - startPosition + contentLength;
        _encodedField = new byte[totalLength];
        Buffer.BlockCopy(bytes, startPosition, _encodedField, 0, totalLength);
    }

    private static int DecodeLength(IList<byte> buffer, int offset, out int contentStart)
    {
        contentStart = offset + 1;
        // Short form: a byte below 0x80 is the length itself, and content starts on the next byte.
        if (buffer[offset] < 0x80)
            return buffer[offset];
        // Long form: the low seven bits give how many big-endian length bytes follow. Example:
        // 0x82 0x01 0x2C means length 300, and content starts three bytes after offset.
        var lengthOfLength = buffer[offset] & 0x7F;
        if (lengthOfLength > buffer.Count - offset - 1)
            throw new SerializationException("An error occurred during deserialization of message field. Field length is wrong.");
        var length = 0;
        for (var i = 0; i < lengthOfLength; i++)
        {
            // Checked before each shift so that adding another byte can never overflow int into a
            // negative length.
            if (length > (int.MaxValue >> 8))
                throw new SerializationException("An error occurred during deserialization of message field. Field length is wrong.");
            length <<= 8;
            length += buffer[offset + 1 + i];
        }
        contentStart = contentStart + lengthOfLength;
        return length;
    }

    private byte[] EncodeLength()
    {
        var length = _encodedContent.Length;
        if (length < 0x80)
            return new[] { (byte)length };
        // Long lengths always take the full four bytes of an int, reversed into big-endian order.
        // Example: 300 is written as 0x84 0x00 0x00 0x01 0x2C.
        var lengthBytes = BitConverter.GetBytes(length);
        if (BitConverter.IsLittleEndian)
            lengthBytes = lengthBytes.Reverse().ToArray();
        var prefix = new[] { (byte)(0x80 + lengthBytes.Length) };
        lengthBytes = ByteArrayJoiner.Concat2(prefix, lengthBytes);
        return lengthBytes;
    }
}

/// <summary>
/// Представляет сообщение SNMP-протокола.
/// </summary>
public class SnmpPdu
{
    private const int SequenceTypeCode = 0x30;

    protected FieldListTypeWrapper varbindList;
    private TlvField _content;
    private IntegerTypeWrapper _requestId;

    protected SnmpPdu(ProtocolDataUnitCode pduCode, ProtocolVersionCode version, string community, int requestId, int nonRepeaters, int maxRepetitions, Dictionary<ObjectIdentifier, IMessageFieldVisitor> fieldVisitors)
    {
        var fields = ToVarbindFields(fieldVisitors);
        BuildFullContent(pduCode, version, community, requestId, nonRepeaters, maxRepetitions, fields);
    }

    public int GetRequestId()
    {
        return _requestId.Value;
    }

    public Dictionary<ObjectIdentifier, IMessageFieldVisitor> GetVarbinds()
    {
        return ToFieldVisitors(varbindList.Value);
    }

    /// <summary>
    /// Сериализует сообщение в поток байт
    /// </summary>
    /// <returns></returns>
    public byte[] Encode()
    {
        return _content.Encode();
    }

    /// <summary>
    /// Десериализует сообщение. При этом объект полностью заменяется на созданный из байт значениями.
    /// </summary>
    /// <param name="bytes">Сериализованное представление объекта</param>
    /// <param name="startPosition">Позиция начала объекта в потоке</param>
    public void Decode(byte[] bytes, int startPosition)
    {
        // Decodes into the wrapper tree built by the constructor. _requestId and varbindList
        // belong to that same tree, so GetRequestId and GetVarbinds read the decoded values
        // afterwards.
        _content.Decode(bytes, startPosition);
    }

    /// <summary>
    /// Преобразует карту идентификаторов объектов и соответствующих им значений
    /// </summary>
    /// <param name="fieldVisitors"></param>
    /// <returns></returns>
    protected static TlvField[] ToVarbindFields(
            Dictionary<ObjectIdentifier, IMessageFieldVisitor> fieldVisitors)
    {
        var fields = new List<TlvField>();
        // A null map gives an empty varbind list, which the request subclasses pass and then fill
        // in afterwards.
        if (fieldVisitors == null)
            return fields.ToArray();
        foreach (var item in fieldVisitors)
        {
            var idType = new ObjectIdTypeWrapper(item.Key);
            var keyField = new TlvField(idType);
            var valueField = new TlvField(item.Value);
            // Each varbind is a sequence of exactly two fields, the identifier followed by its
            // value; ToFieldVisitors reads them back by position 0 and 1.
            var wrapper = new FieldListTypeWrapper(
                SequenceTypeCode,
                new[] { keyField, valueField });
            var content = new TlvField(wrapper);
            fields.Add(content);
        }
        return fields.ToArray();
    }

    private static Dictionary<ObjectIdentifier, IMessageFieldVisitor> ToFieldVisitors(
        IEnumerable<TlvField> fields)
    {
        var result = new Dictionary<ObjectIdentifier, IMessageFieldVisitor>();
        foreach (var item in fields)
        {
            // Casts assume every decoded varbind has the layout built in ToVarbindFields; any
            // other layout throws InvalidCastException.
            var wrapper = ((FieldListTypeWrapper)item.Content);
            var keyField = wrapper.Value[0];
            var objectId = ((ObjectIdTypeWrapper)keyField.Content).Value;
            var value = wrapper.Value[1].Content;
            // ObjectIdentifier does not override Equals or GetHashCode, so keys are matched by
            // reference. Two equal identifiers decoded separately become two distinct entries.
            result.Add(objectId, value);
        }
        return result;
    }

    /// <summary>
    /// Конструирует объект сообщения заданными значениями.
    /// </summary>
    /// <param name="pduCode">Код операции</param>
    /// <param name="version">Версия протокола</param>
    /// <param name="community">Контекст</param>
    /// <param name="requestId">Идентификатор запроса</param>
    /// <param name="nonRepeaters">Параметр для операции GetBulk</param>
    /// <param name="maxRepetitions">Параметр для операции GetBulk</param>
    /// <param name="fields">Значения полей сообщения(принятых типов)</param>
    private void BuildFullContent(
        ProtocolDataUnitCode pduCode,
        ProtocolVersionCode version,
        string community, int requestId, int nonRepeaters, int maxRepetitions,
        TlvField[] fields)
    {
        _requestId = new IntegerTypeWrapper(requestId);
        varbindList = new FieldListTypeWrapper(
            SequenceTypeCode,
            fields);
        //VarBinds(List of Object identifier and related value)

        //Merge all parts into the result message
        var vers = new IntegerTypeWrapper((int)version);
        var communityScope = new OctetStringTypeWrapper(community);
        var nonRepeat = new IntegerTypeWrapper(nonRepeaters);
        var maxRepeat = new IntegerTypeWrapper(maxRepetitions);
        // Layout: sequence { version, community, PDU { requestId, nonRepeaters, maxRepetitions,
        // varbinds } }. Request types other than GetBulk pass 0 for the middle two integers.
        var messageBody = new FieldListTypeWrapper(
            SequenceTypeCode,
            new[] {
                        new TlvField(vers),
                        new TlvField(communityScope),
                        new TlvField(new FieldListTypeWrapper(
                                                 (byte)pduCode,
                                                 new[] { new TlvField(_requestId), 
                                                             new TlvField(nonRepeat),
                                                             new TlvField(maxRepeat),
                                                             new TlvField(varbindList) }))
                });//message body is a sequence of three objects
        // _requestId and varbindList are shared with this tree rather than copied, so later
        // changes to varbindList.Value are encoded, and decoded values appear in them.
        _content = new TlvField(messageBody);
    }
}

/// <summary>
/// Представляет запрос GetNext SNMP-протокола.
/// </summary>
public class SnmpGetNextRequest : SnmpRequest
{
    public SnmpGetNextRequest(ProtocolVersionCode version, string community, int requestId, params ObjectIdentifier[] objects)
        : base(ProtocolDataUnitCode.GetNextRequest, version, community, requestId, objects)
    { }
}

/// <summary>
/// Представляет общие для всех запросов Get-Like операции протокола SNMP.
/// </summary>
public class SnmpRequest : SnmpPdu
{
    protected SnmpRequest(ProtocolDataUnitCode pduCode, ProtocolVersionCode version,
        string community, int requestId, params ObjectIdentifier[] objects)
        : base(pduCode, version, community, requestId, 0, 0, null)
    {
        // The base constructor builds an empty varbind list first; replacing its Value works
        // because the message tree holds the same varbindList object. Each identifier is paired
        // with a null value. Passing the same instance twice throws ArgumentException.
        var fieldVisitors = objects.ToDictionary<ObjectIdentifier, ObjectIdentifier, IMessageFieldVisitor>(objectId => objectId, objectId => new NullTypeWrapper());
        varbindList.Value = SnmpPdu.ToVarbindFields(fieldVisitors);
    }
}

/// <summary>
/// Представляет запрос GetBulk SNMP-протокола.
/// </summary>
public class SnmpGetBulkRequest : SnmpPdu
{
    /// <summary>
    /// Конструирует объект запроса.
    /// </summary>
    /// <param name="version">Версия протокола(v1)</param>
    /// <param name="community">Контейнер запроса</param>
    /// <param name="requestId">Идентификатор запроса</param>
    /// <param name="nonRepeaters">Количество первых объектов для которых возвращается только следующий(после объекта из запроса). То есть, если задано 2, то и запрошенный, и также следующие два</param>
    /// <param name="maxRepetitions">Максимальное количество возвращаемых объектов</param>
    /// <param name="objects">Объекты, следущие за которыми необходимо вернуть</param>
    public SnmpGetBulkRequest(ProtocolVersionCode version, string community, int requestId, int nonRepeaters,
        int maxRepetitions, params ObjectIdentifier[] objects)
        : base(ProtocolDataUnitCode.GetBulkRequest, version, community, requestId, nonRepeaters, maxRepetitions, null)
    {
        // Same replacement as in SnmpRequest: every identifier gets a null value, and the shared
        // varbindList carries the result into the encoded message.
        var fieldVisitors = objects.ToDictionary<ObjectIdentifier, ObjectIdentifier, IMessageFieldVisitor>(id => id, id => new NullTypeWrapper());
        varbindList.Value = SnmpPdu.ToVarbindFields(fieldVisitors);
    }
}

/// <summary>
/// Представляет ответ SNMPv1-протокола на запрос на получение информации.
/// </summary>
public class SnmpResponse : SnmpPdu
{
    /// <summary>
    /// The constructor values only fill the message shape; Decode replaces them with the received
    /// ones.
    /// </summary>
    public SnmpResponse()
        : base(ProtocolDataUnitCode.GetResponse, ProtocolVersionCode.V1, string.Empty, 0, 0, 0, null)
    { }
}

/// <summary>
/// Представляет запрос Set SNMP-протокола.
/// </summary>
public class SnmpSetRequest : SnmpPdu
{
    /// <summary>
    /// Конструирует объект запроса.
    /// </summary>
    /// <param name="version">Версия протокола(v1)</param>
    /// <param name="community">Контейнер запроса</param>
    /// <param name="requestId">Идентификатор запроса</param>
    /// <param name="packageContent">Пакет, состоящий из пар: идентификатор объект и значение, присваеваемое идентифицированному объекту</param>
    public SnmpSetRequest(ProtocolVersionCode version, string community, int requestId,
        Dictionary<ObjectIdentifier, IMessageFieldVisitor> packageContent)
        : base(ProtocolDataUnitCode.SetRequest, version, community, requestId, 0, 0, packageContent)
    { }
}

/// <summary>
/// Базовый класс SNMP-сущности с набором идентификаторов объектов.
/// </summary>
public abstract class SnmpEntityBase
{
    private ObjectIdentifier _community;
    private ProtocolVersionCode _protocolVersion;
    private ObjectIdentifier[] _allSupportedVersions;
    private ObjectIdentifier[] _allPersistentEmigratableObjects;

    protected SnmpEntityBase()
    {
    }

    public abstract int ResolveInteger(IntegerTypeWrapper value);

    public abstract IntegerTypeWrapper CreateIntegerValue(ObjectIdentifier objectId, int index);

    public ObjectIdentifier Community
    {
        get { return _community; }
        protected set { _community = value; }
    }

    public ProtocolVersionCode Version
    {
        get { return _protocolVersion; }
        protected set { _protocolVersion = value; }
    }

    public ObjectIdentifier[] ObjectIds
    {
        get { return _allSupportedVersions; }
        protected set { _allSupportedVersions = value; }
    }

    public ObjectIdentifier[] ExtraObjectIds
    {
        get { return _allPersistentEmigratableObjects; }
        protected set { _allPersistentEmigratableObjects = value; }
    }
}
