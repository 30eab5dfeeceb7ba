using System;
using System.Runtime.CompilerServices;
using Gardalor;
using QuabeTec.CodecWrapper;
using QuabeTec.Decoders.Video.Common;

/// <summary>
/// Базовый класс для DX декодера
/// </summary>
internal abstract class DXDecodingSubscriber : VideoDecoderBase, IDisposable
{
    protected readonly ICodecWrapperH264HwDecoder DecoderWrapper;
    private readonly object _sync = new object();
    /// <summary>
    /// This lock is static, so init and teardown are serialized across all instances, not only
    /// within one decoder. It is always taken after the instance _sync, and keeping that order
    /// avoids deadlock.
    /// </summary>
    private static readonly object LocalSync = new object();

    protected readonly McPixelFormats PixelFormat = McPixelFormats.Nv12;

    /// <summary>
    /// Stays true from construction or teardown until the first DecodeFrame. Until then the
    /// WhenReady and IfReady variants return DecodeNoInputData without touching the decoder.
    /// </summary>
    private bool _isDataSeldom = true;

    private volatile bool _isClosed;

    protected DXDecodingSubscriber(ICodecWrapperDecoderFabric decoderFabric, DecodingSubscriberParams decParams)
    {
        if (decParams == null)
        {
            // decoderFabric is not checked, so a null factory fails here with a
            // NullReferenceException.
            throw new ArgumentNullException("decodingSubscriberParams");
        }

        DecoderWrapper = decoderFabric.CreateDecoderInstance(decParams);
    }

    public override byte[] GetSpecInitData()
    {
        lock (_sync)
        {
            return DecoderWrapper.SpecInitData;
        }
    }

    public override bool IsDecoderInitialized()
    {
        lock (_sync)
        {
            return DecoderWrapper.IsInit;
        }
    }

    protected abstract int InitCore(byte[] specInitData);

    protected abstract DecodeStatus DecodeCore(FrameInput src, DecodeParams surface, ref DecodeContext reqType);

    #region Effectors ===========================================================================================================================================

    /// <summary>
    /// Инициализация декодера
    /// </summary>
    /// <param name="specInitData">спецификация</param>
    /// <returns>результат инициализации декодера</returns>
    public override int InitializeDecoder(byte[] specInitData)
    {
        if (specInitData==null)
            throw new ArgumentException("SpecInitData"); 

        lock (_sync)
        {
            lock (LocalSync)
            {
                // Если декодер уже инициализирован(например, были изменены некоторые параметры кодека), необходимо освободить все 
                // выделенные декодеру ресурсы (DeInit) и выполнить повторную инициализацию
                if (DecoderWrapper.IsInit)
                    internalDeinit();

                return InitCore(specInitData);
            }

        }
    }

    /// <summary>
    /// Декодирует из закодированного потока видео
    /// </summary>
    /// <param name="src">входной поток данных</param>
    /// <param name="surface">параметры декодируемого видео</param>
    /// <param name="reqType">параметры буфера вывода (коммуникативный параметр через который мы запрашиваем то что нам надо и возвращаем что есть)</param>
    /// <returns>статус декодирования</returns>
    public override DecodeStatus DecodeFrame(FrameInput src, DecodeParams surface, ref DecodeContext reqType)
    {
        lock (_sync)
        {
            // Only this entry point clears the flag, so the conditional variants start decoding
            // only after a plain DecodeFrame has been called at least once.
            _isDataSeldom = false;

            return DecodeCore(src, surface, ref reqType);
        }
    }

    /// <summary>
    /// Декодирует из закодированного потока видео, если после инициализации уже поступали данные
    /// </summary>
    /// <param name="src">входной поток данных</param>
    /// <param name="surface">параметры декодируемого видео</param>
    /// <param name="reqType">параметры буфера вывода (коммуникативный параметр через который мы запрашиваем то что нам надо и возвращаем что есть)</param>
    /// <returns>статус декодирования</returns>
    public override DecodeStatus DecodeFrameWhenReady(FrameInput src, DecodeParams surface, ref DecodeContext reqType)
    {
        lock (_sync)
        {
            if (_isDataSeldom)
                return DecodeStatus.DecodeNoInputData;

            return DecodeCore(src, surface, ref reqType);
        }
    }

    /// <summary>
    /// Декодирует из закодированного потока видео, если после инициализации уже поступали данные
    /// </summary>
    /// <param name="src">входной поток данных</param>
    /// <param name="surface">параметры декодируемого видео</param>
    /// <param name="reqType">параметры буфера вывода (коммуникативный параметр через который мы запрашиваем то что нам надо и возвращаем что есть)</param>
    /// <returns>статус декодирования</returns>
    public override DecodeStatus DecodeFrameIfReady(FrameInput src, DecodeParams surface, ref DecodeContext reqType)
    {
        lock (_sync)
        {
            if (_isDataSeldom)
                return DecodeStatus.DecodeNoInputData;

            return DecodeCore(src, surface, ref reqType);
        }
    }

    /// <summary>
    /// Освобождает ресурсы декодера
    /// </summary>
    public override void Deinit()
    {
        lock (_sync)
        {
            lock (LocalSync)
            {
                internalDeinit();
            }
        }
    }


    #endregion


    #region внутренние механизмы

    /// <summary>
    /// Обрабатывает флаг VideoRequiredTypes.ReqTypeInterleaveBuffer в параметрах декодирования
    /// </summary>
    /// <param name="vrt">параметры декодирования</param>
    /// <returns>true - если флаг обнаружен, false - если не был установлен</returns>
    protected bool ConsumeRequiredFlag(ref VideoRequiredTypes vrt)
    {
        bool result = ((vrt & VideoRequiredTypes.ReqTypeInterleaveBuffer) ==
                       VideoRequiredTypes.ReqTypeInterleaveBuffer);

        if (result)
            vrt &= ~VideoRequiredTypes.ReqTypeInterleaveBuffer;

        return result;
    }

    protected virtual void OnResourcesReleased()
    {
    }

    private void internalDeinit()
    {
        try
        {
            // Resetting the flag first means that after a re-init or teardown, the conditional
            // decodes wait for a fresh DecodeFrame even if freeing fails.
            _isDataSeldom = true;

            DecoderWrapper.FreeUnmanaged();

            OnResourcesReleased();
        }
        catch (Exception e)
        {
            LogManager.LogException(e,
                "Ошибка в процессе очистки ресурсов  декодера H264. Попробуйте использовать альтернативный декодер для данного потока.");
        }
    }

    #endregion

    #region методы IDisposable

    /// <summary>
    /// Реализация IDisposable
    /// </summary>
    public void Dispose()
    {
        // A quick check without the lock avoids contention on repeated Dispose calls. The second
        // check under the lock makes sure teardown runs only once.
        if (_isClosed)
            return;

        lock (_sync)
        {
            if (_isClosed)
                return;

            lock (LocalSync)
            {
                internalDeinit();
            }

            // Set only after teardown, so a Dispose running at the same time and passing the first
            // check waits on _sync and then returns at the inner check.
            _isClosed = true;
            
        }
    }

    #endregion
}
