/*
 * Converts decoder commands and their results between objects and byte arrays. Outgoing objects
 * are dispatched by runtime type to the matching Serialize overload. Incoming bytes are dispatched
 * by the command code in a leading header. Decoding pins the array and moves a single pointer
 * through it: first the header, then, for commands that carry one, a body packet read from the
 * bytes right after it. Each structure is read by a cached backward-compatible deserializer that
 * accepts layouts written shorter or longer than the current one. Its InvalidDataException is
 * rethrown as CommandSerializerException.
 */
using System;
using System.IO;

using QuabeTec.DecodingServer.Common.Serializing;

using CommandType = QuabeTec.DecodingServer.Common.Serializing.Commands.CommandType;

/// <summary>
/// Класс-сериализатор команд, принимаемых декодером и возвращаемых декодером после выполенения команды.
/// </summary>
internal partial class CommandSerializer
{
    // Кеши десериализаторов
    private readonly BackwardCompatibilityStructureDeserializer<StartDecodingPacket> _decodingRequestDeserializer = new BackwardCompatibilityStructureDeserializer<StartDecodingPacket>();
    private readonly BackwardCompatibilityStructureDeserializer<SubscriberPacket> _subscriberPacketDeserializer = new BackwardCompatibilityStructureDeserializer<SubscriberPacket>();
    /// <summary>
    /// Each cached deserializer keeps its own padding buffer after its first short read, so one
    /// CommandSerializer instance carries that state across all its calls.
    /// </summary>
    private readonly BackwardCompatibilityStructureDeserializer<CommandHeader> _commandHeaderDeserializer = new BackwardCompatibilityStructureDeserializer<CommandHeader>();
    private readonly BackwardCompatibilityStructureDeserializer<CommandPacket> _commandPacketDeserializer = new BackwardCompatibilityStructureDeserializer<CommandPacket>();
    private readonly BackwardCompatibilityStructureDeserializer<ChannelStreamPacket> _channelStreamPacketDeserializer = new BackwardCompatibilityStructureDeserializer<ChannelStreamPacket>();
    private readonly BackwardCompatibilityStructureDeserializer<IdPacket> _idPacketDeserializer = new BackwardCompatibilityStructureDeserializer<IdPacket>();

    /// <summary>
    /// Сериализует команду в байтовый массив.
    /// </summary>
    /// <param name="command">Команда.</param>
    /// <returns>Сериализованную команду.</returns>
    public byte[] SerializeCommand(SessionBase command)
    {
        if (command == null)
            throw new ArgumentNullException("command");

        // Type patterns are tested top to bottom, so if one of these classes derives from another,
        // the derived case must come first or the base case takes it.
        switch (command)
        {
            case DecodingSession decodingSession:
                return Serialize(decodingSession);
            case ChannelStreamDescriptor channelStreamDescriptor:
                return Serialize(channelStreamDescriptor);
            case ClientSession clientSession:
                return Serialize(clientSession);
            default:
                throw new CommandSerializerException("Неизвестный тип команды");
        }
    }

    /// <summary>
    /// Десериализует команду из байтового массива.
    /// </summary>
    /// <param name="bytes">Байтовый массив.</param>
    /// <returns>Десериализованная команда.</returns>
    public unsafe SessionBase DeserializeCommand(byte[] bytes)
    {
        if(bytes == null)
            throw new ArgumentNullException("bytes");

        // Holds the count of bytes not yet consumed; each Deserialize call lowers it by the size
        // recorded in the structure it reads.
        var dataSize = bytes.Length;
        try
        {
            // Pinning keeps the address fixed while the deserializers read through the raw
            // pointer. An empty array leaves dataSize at 0, so the header read fails its four-byte
            // check before touching memory and is reported as a header error.
            fixed (byte* bytesPtr = bytes)
            {
                var ptr = (IntPtr)bytesPtr;
                // Reads the leading Int32 size and advances past it. Example: a 40-byte array
                // whose header records 12 leaves ptr 12 bytes in and dataSize at 28.
                var header = _commandHeaderDeserializer.Deserialize(ref ptr, ref dataSize);

                switch (header.Command)
                {
                    case CommandType.KeepAlive:
                        // KeepAlive carries no body, so any bytes after the header are ignored.
                        return new ClientSession(header.RequestId, header.ClientId);

                    case CommandType.Remove:
                        {
                            // The body starts exactly where the header read left ptr, so the
                            // header must be read first.
                            var packet = _channelStreamPacketDeserializer.Deserialize(ref ptr, ref dataSize);

                            return
                                new ChannelStreamDescriptor(
                                    header.RequestId,
                                    header.ClientId,
                                    packet.ChannelStreamType,
                                    packet.ChannelId,
                                    packet.ProviderId);
                        }

                    case CommandType.Attach:
                        {
                            var packet = _decodingRequestDeserializer.Deserialize(ref ptr, ref dataSize);

                            return
                                new DecodingSession(
                                    header.RequestId,
                                    header.ClientId,
                                    CreateDecodingChannel(packet));
                        }

                    default:
                        // Thrown inside the try, but it is not an InvalidDataException, so it
                        // passes out unwrapped.
                        throw new CommandSerializerException("Неизвестный тип команды");
                }
            }
        }
        catch (InvalidDataException exception)
        {
            // Size or length errors from any structure read, body included, end up here, and the
            // original error is kept as the inner exception.
            throw new CommandSerializerException("Ошибка при десериализации заголовка", exception);
        }
    }

    /// <summary>
    /// Сериализует результат выполнения команды в байтовый массив.
    /// </summary>
    /// <param name="commandResult">Результат выполнения команды.</param>
    /// <returns>Сериализованный результат выполнения команды.</returns>
    public byte[] SerializeResult(IdentifiedItem commandResult)
    {
        if (commandResult == null)
            throw new ArgumentNullException("commandResult");

        switch (commandResult)
        {
            case KeepAliveItem simpleItem:
                return Serialize(simpleItem);
            case GroupedItem groupedItem:
                return Serialize(groupedItem);
            case ParentedItem parentedItem:
                return Serialize(parentedItem);
            default:
                throw new CommandSerializerException("Неизвестный тип результата исполнения команды");
        }
    }

    /// <summary>
    /// Десереализует результат выполнения команды из байтового массива.
    /// </summary>
    /// <param name="bytes">Байтовый массив.</param>
    /// <returns>Десериализованный результат выполнения команды.</returns>
    /// <exception cref="CommandSerializerException">Байтовый массив имеет неверный формат.</exception>
    public unsafe IdentifiedItem DeserializeResult(byte[] bytes)
    {
        if (bytes == null)
            throw new ArgumentNullException("bytes");

        try
        {
            fixed (byte* bytesPtr = bytes)
            {
                var ptr = (IntPtr)bytesPtr;
                var dataSize = bytes.Length;

                // Results use CommandPacket rather than CommandHeader as their header. Its
                // SubscriberId becomes the first argument of every result built below.
                var header = _commandPacketDeserializer.Deserialize(ref ptr, ref dataSize);
                switch (header.Command)
                {
                    case CommandType.KeepAlive:
                        // KeepAlive results have no body after the header.
                        return new KeepAliveItem(header.SubscriberId);

                    case CommandType.Attach:
                        {
                            // Attach results carry a subscriber packet whose source id, subscriber
                            // id and flags fill the ParentedItem.
                            var packet = _subscriberPacketDeserializer.Deserialize(ref ptr, ref dataSize);

                            return
                                new ParentedItem(
                                    header.SubscriberId,
                                    packet.SourceId,
                                    packet.SubscriberId,
                                    packet.Flags);
                        }

                    case CommandType.Remove:
                        {
                            // Remove results carry only an id packet, giving the GroupedItem its
                            // second id.
                            var packet = _idPacketDeserializer.Deserialize(ref ptr, ref dataSize);

                            return
                                new GroupedItem(
                                    header.SubscriberId,
                                    packet.SubscriberId);
                        }
                }
            }

            // Reached only when the command code matches none of the three cases, because this
            // switch has no default branch.
            throw new CommandSerializerException("Неизвестный тип результата исполнения команды");
        }
        catch (InvalidDataException exception)
        {
            throw new CommandSerializerException("Ошибка при десериализации заголовка", exception);
        }
    }

    /// <summary>
    /// Maps the flat start-decoding packet onto a channel. Codec choices go into
    /// AdditionalDecodingInfo, and frame rate and scaling settings go into the subscriber
    /// parameters. RotationMode is passed both to the post-decoding converter and to the channel
    /// itself.
    /// </summary>
    private static DecodingChannel CreateDecodingChannel(StartDecodingPacket packet)
    {
        var additionalDecodingInfo =
            new Gardalor.DecodingProviding.AdditionalDecodingInfo(
                packet.IsUseFFmpegMpeg4,
                packet.IsUseIpp61H264,
                packet.IppDeinterlacingMethod);
        var subscriber =
            new IFrameSubscriber(
                packet.DecoderId,
                Gardalor.VideoRequiredTypes.Frame,
                packet.MaxConcurrentUsedDecodedFrame)
            {
                SubscriberParams =
                {
                    DecodingFps = packet.DecodingFps,
                    DecodingFpsLimitOnlyForMjpeg = packet.DecodingFpsLimitOnlyForMjpeg,
                    ForceUseAltVideoDecoder = packet.ForceUseAltVideoDecoder,
                    AdditionalDecodingInfo = additionalDecodingInfo,
                    PostDecodingParameters =
                        new Gardalor.DecodingSystem.VideoConvertorParameters(
                            packet.ScaledWidth,
                            packet.ScaledHeight,
                            packet.ScalingQuality,
                            packet.PixelFormat,
                            packet.RotationMode,
                            10)
                }
            };

        return new DecodingChannel(
            packet.ChannelStreamType,
            packet.ChannelId,
            packet.RotationMode,
            subscriber);
    }
}
