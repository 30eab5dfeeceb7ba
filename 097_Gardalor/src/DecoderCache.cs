/*
 * Caches decoder sessions per channel stream type, creates or replaces them as decodable frames
 * arrive, and attaches them to each frame. Two dictionaries are kept: one for frame decoders,
 * which also holds audio decoders, and one for full-frame decoders. A single lock on _decoders
 * guards both. DecodeFrame takes that lock and passes the frame to the audio or video path, which
 * asks DecoderFactory for new sessions when none are cached or the cached one no longer fits the
 * frame. Sessions are always removed under the lock, but they are freed later on a thread-pool
 * thread through FreeDecoders.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using QuabeTec.DecodingSystem;
using QuabeTec.PlatformInvoke;
using Gardalor.DecodingProviding;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Sound;

class DecoderCache
{
    /// <summary>Фабрика декодеров</summary>
    private readonly DecoderFactory _decodersFactory;

    /// <summary>Декодеры</summary>
    private readonly Dictionary<ChannelStreamTypes, DecoderSession> _decoders =
        new Dictionary<ChannelStreamTypes, DecoderSession>();

    /// <summary>Декодеры полноэкранных кадров</summary>
    private readonly Dictionary<ChannelStreamTypes, DecoderSession> _fullFrameDecoders =
        new Dictionary<ChannelStreamTypes, DecoderSession>();

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="decodersFactory">Фабрика декодеров</param>
    public DecoderCache(DecoderFactory decodersFactory)
    {
        if (decodersFactory == null) throw new ArgumentNullException("decodersFactory");

        _decodersFactory = decodersFactory;
    }

    /// <summary>Удалить все декодеры и освободить ресурсы</summary>
    public void ReleaseAllDecoders()
    {
        // The method returns before the sessions are freed. Freeing runs on a thread-pool thread,
        // which resets each session rather than disposing it. Any exception is logged and
        // swallowed.
        try
        {
            var decoders = TakeAllDecoders();
            if (decoders.Count > 0)
            {
                ThreadPool.QueueUserWorkItem(ReleaseDecodersCallback, decoders);
            }
        }
        catch(Exception ex)
        {
            ErrorLog.Error(ex, "dxmlf,2222lsdflklsdfolsdfksdfkosdfklsdfkdfsldfs");
        }
    }

    /// <summary>Удалить все декодеры и освободить ресурсы</summary>
    public void DisposeAllDecoders()
    {
        // Works like ReleaseAllDecoders, except that the queued callback disposes sessions that
        // implement IDisposable.
        try
        {
            var decoders = TakeAllDecoders();
            if (decoders.Count > 0)
            {
                ThreadPool.QueueUserWorkItem(DisposeDecodersCallback, decoders);
            }
        }
        catch(Exception ex)
        {
            ErrorLog.Error(ex, "fkfdldfg;lgfd;;dfg;gfd;;.dgf.;dgf;dfg");
        }
    }

    /// <summary>Заблокировать коллекции декодеров и вернуть и очистить все декодеры</summary>
    /// <returns>Удаленные декодеры</returns>
    private List<DecoderSession> TakeAllDecoders()
    {
        List<DecoderSession> decoders;
        // Both dictionaries are emptied in one critical section, so DecodeFrame, which holds the
        // same lock, never sees one cleared and the other not. A session stored in both
        // dictionaries appears twice in the returned list, and the IsDisposed check in
        // FreeDecoders frees it only once.
        lock (_decoders)
        {
            decoders = new List<DecoderSession>(_decoders.Values);
            _decoders.Clear();

            decoders.AddRange(_fullFrameDecoders.Values);
            _fullFrameDecoders.Clear();
        }

        return decoders;
    }

    /// <summary>Удалить все декодеры и освободить ресурсы</summary>
    private void ReleaseDecodersCallback(object state)
    {
        try
        {
            // The state is the list queued by ReleaseAllDecoders or ReleaseDecoders. needDispose
            // stays false, so every session is reset rather than disposed.
            FreeDecoders((List<DecoderSession>)state);
        }
        catch(Exception ex)
        {
            ErrorLog.Error(ex, "dxtghjgmlf,lsdflklsdfolsdfksdfkosdfklsdfkdfsldfs");
        }
    }

    /// <summary>Удалить все декодеры и освободить ресурсы</summary>
    private void DisposeDecodersCallback(object state)
    {
        try
        {
            FreeDecoders((List<DecoderSession>)state, true);
        }
        catch(Exception ex)
        {
            ErrorLog.Error(ex, "dxtghjgmlf,lsdflklsdfolsdfksdfkosdfklsdfkdfsldfs");
        }
    }

    /// <summary>Удалить все декодеры и освободить ресурсы</summary>
    /// <param name="decoders">декодеры</param>
    private static void FreeDecoders(IEnumerable<DecoderSession> decoders, bool needDispose = false)
    {
        // A session flagged busy is freed only after this thread owns IsStopRequested under the
        // session's lock. If another freeing thread already holds the flag, this thread waits on
        // FrameReadySignal in 30-second slices and retries, so the loop ends only once this thread
        // has raised the flag itself. An idle session skips this handshake and is freed directly.
        // An error on one session is logged, and the rest of the list is still processed.
        foreach (var decoder in decoders)
        {
            // Set back to true once this thread raises the stop flag itself, so a decoder whose
            // earlier wait timed out is still freed once it is taken.
            var blocked = true;
            try
            {
                if (decoder.IsBusy)
                {
                    while (true)
                    {
                        lock (decoder)
                        {
                            // Raising the flag and resetting the signal makes any later claimant
                            // block until the finally block of this pass sets the signal again.
                            if (!decoder.IsStopRequested)
                            {
                                decoder.IsStopRequested = true;
                                blocked = true;

                                if (decoder.FrameReadySignal != null)
                                    decoder.FrameReadySignal.Reset();

                                break;
                            }

                            // The signal is created unsignalled by the first thread that has to
                            // wait, under the same lock that guards the flag.
                            if (decoder.FrameReadySignal == null)
                                decoder.FrameReadySignal = new ManualResetEvent(false);
                        }

                        // The wait happens outside the lock so that the owning thread can enter
                        // the lock in its finally block to clear the flag and set the signal.
                        blocked = decoder.FrameReadySignal.WaitOne(TimeSpan.FromMilliseconds(30000));
                    }
                }

                // IsDisposed is set before freeing, so a duplicate entry or a later call skips a
                // session that was already handled, even if Dispose or Reset threw.
                if (blocked && !decoder.IsDisposed)
                {
                    decoder.IsDisposed = true;
                    
                    var id = decoder as IDisposable;
                    // Dispose is called only on the dispose path and only for sessions
                    // implementing IDisposable. Every other case calls Reset.
                    if (needDispose && id != null)
                        id.Dispose();
                    else
                        decoder.Reset();
                }
            }
            catch(Exception ex)
            {
                ErrorLog.Error(ex, "dxfdkgfdmdmfkdfdgddg");
            }
            finally
            {
                // Clearing the flag and setting the signal wakes any other thread waiting to free
                // the same busy session. That thread then claims the flag, sees IsDisposed and
                // skips the free.
                if (decoder.IsBusy)
                {
                    lock (decoder)
                    {
                        decoder.IsStopRequested = false;
                        if (decoder.FrameReadySignal != null)
                            decoder.FrameReadySignal.Set();
                    }
                }
            }
        }
    }

    /// <summary>Удалить декодер и освободить ресурсы</summary>
    public void ReleaseDecoders(ChannelStreamTypes streamType)
    {
        // Removes the stream type from both dictionaries under the lock. An audio stream type with
        // only a _decoders entry yields a one-item list, and an unknown type queues nothing. The
        // method is also called from ApplyAudioFrame and ApplyVideoFrame while DecodeFrame already
        // holds the lock, and Monitor locks are reentrant, so this does not deadlock.
        try
        {
            var decoders = new List<DecoderSession>();
            lock (_decoders)
            {
                if (_decoders.ContainsKey(streamType))
                {
                    decoders.Add(_decoders[streamType]);
                    _decoders.Remove(streamType);
                }

                if (_fullFrameDecoders.ContainsKey(streamType))
                {
                    decoders.Add(_fullFrameDecoders[streamType]);
                    _fullFrameDecoders.Remove(streamType);
                }
            }

            if (decoders.Count > 0)
            {
                ThreadPool.QueueUserWorkItem(ReleaseDecodersCallback, decoders);
            }
        }
        catch (Exception ex)
        {
            ErrorLog.Error(ex, "dfdfdxmlf,2222lsdflklsdfolsdfksdfkosdfklsdfkdfsldfs");
        }
    }

    /// <summary>
    /// Создать медиа кадр
    /// </summary>
    /// <param name="rawFrame">Сырой кадр</param>
    /// <param name="srcId">Идентификатор источника данных</param>
    /// <param name="receivedTime">Время получения кадра</param>
    /// <returns>Медиа-кадр. Если вернут null - выполнять декодирование не нужно</returns>
    public static DecodableFrame CompileFrame(RawFrameWrapper rawFrame, Guid srcId, DateTime receivedTime)
    {
        return FrameCompiler.CompileFrame(rawFrame, srcId, receivedTime);
    }

    /// <summary>
    /// Применить кадр к декодеру
    /// </summary>
    /// <param name="streamType">Тип видеопотока</param>
    /// <param name="frame">Кадр</param>
    /// <param name="handlerId">Идентификатор обработчика кадра</param>
    /// <param name="decodingParams">Параметры, необходимые для декодирования видеокадра</param>
    /// <param name="additionalDecodingInfoProvider">Поставщик дополнительной информации для декодирования</param>
    /// <returns>Успешность применения</returns>
    public bool? DecodeFrame(ChannelStreamTypes streamType, DecodableFrame frame, Guid handlerId, 
        DecodingSubscriberParams decodingParams, IDecodingInfoProvider additionalDecodingInfoProvider)
    {
        // Returns true when a decoder was attached. Returns false for a null frame or a frame type
        // other than Audio or Video. Returns null when the video path could not create decoders
        // for the frame.
        if (frame == null) return false;

        // The lock is held across decoder creation and replacement, so concurrent frames for any
        // stream type wait behind it and never see half-updated dictionaries.
        lock (_decoders)
        {
            switch (frame.FrameType)
            {
                case FrameTypes.Audio:
                    return ApplyAudioFrame(streamType, frame);
                case FrameTypes.Video:
                    return ApplyVideoFrame(streamType, frame, handlerId, decodingParams, additionalDecodingInfoProvider);
            }

            return false;
        }

    }

    /// <summary>
    /// Применить аудиокадр
    /// </summary>
    /// <param name="streamType">Тип потока</param>
    /// <param name="frame">Кадр</param>
    /// <returns>Успешность применения</returns>
    private bool? ApplyAudioFrame(ChannelStreamTypes streamType, DecodableFrame frame)
    {
        // An audio frame that is not a SoundFrame makes this cast throw. Audio decoders are cached
        // only in _decoders, never in _fullFrameDecoders.
        var soundFrame = (SoundFrame)frame;

        SoundDecoder decoder;
        DecoderSession existingDecoder;
        if (!_decoders.TryGetValue(streamType, out existingDecoder))
        {
            decoder = _decodersFactory.CreateSoundDecoderFromFrame(soundFrame);
            _decoders.Add(streamType, decoder);
        }
        else
        {
            decoder = (SoundDecoder)existingDecoder;
            // With no cached decoder, one is created. A changed encoding format always replaces
            // the cached one. Otherwise the factory's Ex method decides: a different instance
            // replaces the cached decoder, while the same instance or null keeps it.
            if (decoder.EncodingFormat != soundFrame.EncodingFormat)
            {
                decoder = _decodersFactory.CreateSoundDecoderFromFrame(soundFrame);
                // The new decoder is created before the old one is removed. ReleaseDecoders
                // empties the slot so that Add does not throw on a duplicate key, and the old
                // session is reset on the thread pool.
                ReleaseDecoders(streamType);
                _decoders.Add(streamType, decoder);
            }
            else
            {
                var newDecoder = _decodersFactory.CreateSoundDecoderFromFrameEx(decoder, soundFrame);
                if ((newDecoder != null) && !ReferenceEquals(decoder, newDecoder))
                {
                    decoder = newDecoder;
                    ReleaseDecoders(streamType);
                    _decoders.Add(streamType, decoder);
                }
            }
        }

        // The frame is bound under DecodingBase.BaseDecoding whether its decoder is new or reused.
        soundFrame.SetDecoder(DecodingBase.BaseDecoding, decoder);
        return true;
    }

    /// <summary>
    /// Применить видеокадр
    /// </summary>
    /// <param name="streamType">Тип видеопотока</param>
    /// <param name="frame">Кадр</param>
    /// <param name="handlerId">Идентификатор обработчика кадра</param>
    /// <param name="decodingParams">Параметры, необходимые для декодирования видеокадра</param>
    /// <param name="additionalDecodingInfoProvider">Поставщик дополнительной информации для декодирования</param>
    /// <returns>Успешность применения</returns>
    private bool? ApplyVideoFrame(ChannelStreamTypes streamType, DecodableFrame frame, Guid handlerId, 
        DecodingSubscriberParams decodingParams, IDecodingInfoProvider additionalDecodingInfoProvider)
    {
        DecoderSession decoder;
        var inCashedFrame = _decoders.TryGetValue(streamType, out decoder);

        DecoderSession fullFrameDecoder;
        var inCashedFullFrame = _fullFrameDecoders.TryGetValue(streamType, out fullFrameDecoder);

        // When nothing is cached, decoder is null, so every type test fails and this returns
        // false. Creation is then forced by inCashedFrame instead.
        var isNeedCreateNewDecoders = NeedRecreateDecoders(frame, decoder);

        // A stream type that so far holds only an audio decoder has no full-frame entry, so it
        // also takes this branch and loses its audio decoder.
        if (!inCashedFrame || !inCashedFullFrame || isNeedCreateNewDecoders)
        {
            // decoder and fullFrameDecoder enter holding the cached values, and TryCreateDecoders
            // overwrites them only on its success paths. On failure the cache is untouched, null
            // is returned and the frame gets no decoder.
            if (!TryCreateDecoders(streamType, frame, handlerId, decodingParams, additionalDecodingInfoProvider, ref decoder, ref fullFrameDecoder))
                return null;

            // The old pair is removed and queued for reset before the new pair is added, so
            // neither Add can meet an existing key.
            ReleaseDecoders(streamType);
            _decoders.Add(streamType, decoder);
            _fullFrameDecoders.Add(streamType, fullFrameDecoder);
        }

        frame.SetDecoder(FrameDecodings.Frame, decoder);
        frame.SetDecoder(FrameDecodings.FullFrame, fullFrameDecoder);
        return true;
    }

    /// <summary>
    /// Проверить необходимость пересоздания декодеров для принятого кадра
    /// </summary>
    /// <param name="frame">Кадр</param>
    /// <param name="decoder">Существующий декодер кадра экрана</param>
    /// <returns>true: необходимо пересоздать, false: не нужно</returns>
    private static bool NeedRecreateDecoders(DecodableFrame frame, DecoderSession decoder)
    {
        // Each clause pairs a decoder family with the frame family it serves, and a mismatch
        // forces both decoders to be rebuilt. For example, a cached VideoDecoderBase followed by a
        // frame that is not a DoublingFrameBase makes the first clause true. A decoder matching
        // none of the four types never forces recreation.
        return (decoder is VideoDecoderBase && !(frame is DoublingFrameBase))
               || (decoder is ExtendableDecoderBase && !(frame is RealTimeFrameBase))
               || (decoder is DecoderBase && !(frame is ReferencedBytesDecoder))
               || (decoder is FrameDecoderAdapter && !(frame is VideoFrameDecoder));
    }

    /// <summary>
    /// Создать декодеры
    /// </summary>
    /// <param name="streamType">Тип потока</param>
    /// <param name="frame">Видеокадр</param>
    /// <param name="handlerId">Идентификатор обработчика кадра</param>
    /// <param name="decodingParams">Параметры обработчика кадра</param>
    /// <param name="additionalDecodingInfoProvider">Поставщик дополнительной информации для декодирования</param>
    /// <param name="decoder">Созданный декодер кадр экрана</param>
    /// <param name="fullFrameDecoder">Созданный декодер полноэкранного кадра</param>
    /// <returns>true: успешно создан</returns>
    private bool TryCreateDecoders(ChannelStreamTypes streamType, DecodableFrame frame, Guid handlerId, 
        DecodingSubscriberParams decodingParams, IDecodingInfoProvider additionalDecodingInfoProvider,
        ref DecoderSession decoder, ref DecoderSession fullFrameDecoder)
    {
        var videoDecoding = decodingParams.VideoRequiredType;

        AdditionalDecodingInfo additionalDecodingInfo;
        // When the provider has nothing for this handler, AdditionalDecodingInfo.Empty supplies
        // the three options read below.
        if (!additionalDecodingInfoProvider.TryGetDecodingInfo(handlerId, decodingParams, out additionalDecodingInfo))
        {
            additionalDecodingInfo = AdditionalDecodingInfo.Empty;
        }

        var isUseFfmpegMpeg4 = additionalDecodingInfo.IsUseFFmpegMpeg4;
        var isUseIpp61H264 = additionalDecodingInfo.IsUseIpp61H264;
        var ippDeinterlaceMethod = additionalDecodingInfo.IppDeinterlacingMethod;

        var isUserAltDecoder = decodingParams.ForceUseAltVideoDecoder;
        var isUseFfmpegAltDecoding = decodingParams.IsUseFFmpegAlternativeDecoding;

        // This flag affects only the VideoFrameDecoder branch. It is true when the subscriber asks
        // for FullFrame or when isUseFfmpegMpeg4 and isUseIpp61H264 are both set.
        var isNeedFullFrameDecoding = videoDecoding.HasFlag(VideoRequiredTypes.FullFrame) || (isUseFfmpegMpeg4 && isUseIpp61H264);

        if (frame is VideoFrameDecoder)
        {
            var decoderType = isNeedFullFrameDecoding? FrameDecoderTypes.NativeJpegIppFast: FrameDecoderTypes.NativeJpegIpp;
            // A partial frame overrides the choice with NMjpegDecoder whatever the full-frame
            // need. One instance serves both roles, so both dictionaries end up holding the same
            // object.
            decoderType = ((VideoFrameDecoder)frame).IsPartial ? FrameDecoderTypes.NMjpegDecoder : decoderType;
            decoder = _decodersFactory.CreateDecoder(decoderType, decodingParams, IppDeinterlacingMethod.Line);
            fullFrameDecoder = decoder;
        }
        else if (frame is DoublingFrameBase)
        {
            // Returning false here makes ApplyVideoFrame return null, so such frames are not
            // decoded and the cache keeps its previous decoders.
            if (frame is UnsupportedDoublingFrame)
                return false;

            // Either flag selects FFmpegMpeg4Lav53, otherwise IntelMpeg4Ipp61 is used. Two
            // separate instances of the chosen type are created for the two roles.
            if (isUseFfmpegMpeg4 || isUserAltDecoder)
            {
                decoder = _decodersFactory.CreateDecoder(FrameDecoderTypes.FFmpegMpeg4Lav53, decodingParams, IppDeinterlacingMethod.Line);
                fullFrameDecoder = _decodersFactory.CreateDecoder(FrameDecoderTypes.FFmpegMpeg4Lav53, decodingParams, IppDeinterlacingMethod.Line);
            }
            else
            {
                decoder = _decodersFactory.CreateDecoder(FrameDecoderTypes.IntelMpeg4Ipp61, decodingParams, IppDeinterlacingMethod.Line);
                fullFrameDecoder = _decodersFactory.CreateDecoder(FrameDecoderTypes.IntelMpeg4Ipp61, decodingParams, IppDeinterlacingMethod.Line);
            }
        }
        else if (frame is RealTimeFrameBase)
        {
            if (frame is Format7FrameDecoder)
                return false;

            // isUseIpp61H264 or a forced alternative decoder takes precedence over video-card
            // decoding. Video-card decoding needs both IsUseVideoCardDecoding and the VideoCard
            // flag. Only this IPP branch uses the configured deinterlacing method, and every other
            // branch passes Line.
            if (isUseIpp61H264 || isUserAltDecoder)
            {
                decoder = _decodersFactory.CreateDecoder(FrameDecoderTypes.IntelH264Ipp61, decodingParams, ippDeinterlaceMethod);
                fullFrameDecoder = _decodersFactory.CreateDecoder(FrameDecoderTypes.IntelH264Ipp61, decodingParams, ippDeinterlaceMethod);
            }
            else if (decodingParams.IsUseVideoCardDecoding && videoDecoding.HasFlag(VideoRequiredTypes.VideoCard))
            {
                // Only Hd maps to StreamTypes.Hd, and every other channel stream type maps to
                // Main. The video-card decoder is built from handler id and stream, while the
                // full-frame role gets a separate FFmpegH264Lav53 decoder.
                var streamType2 = streamType == ChannelStreamTypes.Hd ? StreamTypes.Hd : StreamTypes.Main;
                var id = new DecoderStreamId(handlerId, streamType2);
                var d3Info = new DecoderInput(id, FrameSize.Empty);

                decoder = _decodersFactory.CreateDecoder(d3Info, decodingParams);
                fullFrameDecoder = _decodersFactory.CreateDecoder(FrameDecoderTypes.FFmpegH264Lav53, decodingParams, IppDeinterlacingMethod.Line);
            }
            else
            {
                // isUseFfmpegAltDecoding selects the alternative variant, and the same type is
                // used for both roles.
                var decoderType = isUseFfmpegAltDecoding ? FrameDecoderTypes.FFmpegH264Lav53Alternative : FrameDecoderTypes.FFmpegH264Lav53;
                decoder = _decodersFactory.CreateDecoder(decoderType, decodingParams, IppDeinterlacingMethod.Line);
                fullFrameDecoder = _decodersFactory.CreateDecoder(decoderType, decodingParams, IppDeinterlacingMethod.Line);
            }
        }
        else if (frame is ReferencedBytesDecoder)
        {
            // Format27FrameDecoder frames are refused. Every other ReferencedBytesDecoder frame
            // gets two FFmpegHevc instances.
            if (frame is Format27FrameDecoder)
                return false;

            decoder = _decodersFactory.CreateDecoder(FrameDecoderTypes.FFmpegHevc, decodingParams, IppDeinterlacingMethod.Line);
            fullFrameDecoder = _decodersFactory.CreateDecoder(FrameDecoderTypes.FFmpegHevc, decodingParams, IppDeinterlacingMethod.Line);
        }
        else
            return false;

        // This is reached only after one of the four branches has assigned both ref arguments. A
        // frame of any other family returns false above, so DecodeFrame returns null for it.
        return true;
    }
}
