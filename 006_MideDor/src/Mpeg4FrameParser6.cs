using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using System;
using System.Collections.Generic;

/// <summary>
/// Класс преобразует стрим кадров в кадры и субкадры.
/// </summary>
public class Mpeg4FrameParser6 {
    /// <summary>
    /// Менеджер выделения памяти для данных буферов для кадров.
    /// </summary>
    protected IBytesMemoryManager MemoryManager;

    /// <summary>
    /// Делегат, вызываемый при получении очередного кадра.
    /// </summary>
    /// <param name="frame">Полученный кадр.</param>
    public delegate void FrameReceivedHandler(RawMPEG4Frame frame);

    /// <summary>
    /// Делегат, вызываемый при получении очередного кадра.
    /// </summary>
    public FrameReceivedHandler FrameHandler;

    /// <summary>
    /// Последовательность данных, необходимых для инициализации библиотек, работающих с данным типом стрима. Например, для декодировщиков. Хранится в самом стриме.
    /// </summary>
    protected byte[] CodecConfigData;

    /// <summary>
    /// Текущие субкадры.
    /// </summary>
    protected RawFrame[] FrameBuffer;

    protected long LastTimestamp;

    protected long FirstTimestamp;

    protected long TimestampOffset;

    protected long GovCounter;

    protected byte[] VisualObjectSequenceData;
    protected byte[] VisualObjectData;
    protected byte[] VideoObjectLayerData;

    protected bool AwaitingKeyFrame = true;

    protected List<ByteSearch.ByteSegment> PendingChunks = new List<ByteSearch.ByteSegment>();


    public Mpeg4FrameParser6() {
        // Выделение памяти для буфера
        MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16L * 1024 * 1024, 512 * 1024);

        // Выделение памяти для массива с текущими субкадрами, который будут составлять очередной кадр
        FrameBuffer = new RawFrame[512];
    }

    /// <summary>
    /// Forces the parser to wait for new configuration headers and a new key frame before it emits
    /// anything again.
    /// </summary>
    public virtual void Reset() {
        AwaitingKeyFrame = true;

        VisualObjectSequenceData = null;
        VisualObjectData = null;
        VideoObjectLayerData = null;
        CodecConfigData = null;

        PendingChunks.Clear();
    }

    /// <summary>
    /// Order matters: sequence header, then object header, then layer header. Decoders expect them
    /// in this order.
    /// </summary>
    private void BuildCodecConfigData() {
        CodecConfigData = new byte[VisualObjectSequenceData.Length + VisualObjectData.Length + VideoObjectLayerData.Length];

        Buffer.BlockCopy(VisualObjectSequenceData, 0, CodecConfigData, 0, VisualObjectSequenceData.Length);
        Buffer.BlockCopy(VisualObjectData, 0, CodecConfigData, VisualObjectSequenceData.Length, VisualObjectData.Length);
        Buffer.BlockCopy(VideoObjectLayerData, 0, CodecConfigData, VisualObjectSequenceData.Length + VisualObjectData.Length, VideoObjectLayerData.Length);
    }


    /// <summary>
    /// When b is true, the codec configuration is placed before the body. This is how key frames
    /// carry their own initialization data.
    /// </summary>
    private IReferencedBytes AssembleFrameData(bool b) {
        int c = 0;

        if(b) {
            c += CodecConfigData.Length;
        }

        foreach(var p in PendingChunks) {
            c += p._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
        }

        byte[] e = null;

        // Выделение памяти
        e = new byte[c];

        int f = 0;

        if(b) {
            Buffer.BlockCopy(CodecConfigData, 0, e, f,  CodecConfigData.Length);
            f +=  CodecConfigData.Length;
        }

        // Копируем тело
        foreach(var t in PendingChunks) {
            // Each pending segment is copied at the running offset. Its length field sets both the
            // copy size and the next offset.
            Buffer.BlockCopy(t._YZUBn4S0DM4OZ6wkyQml7DAkbDd, t._e4cH66Dq9j5XKIJ3eUu5vDotU5g, e, f, t._3Bm9LWcckCNLB2SRyyIqGo8Twxc);
            f += t._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
        }

        return MemoryManager.CreateReferencedBytesFrom(e);
    }

    /// <summary>
    /// Метод преобразования очередных данных стрима в кадры.
    /// </summary>
    /// <param name="b">Массив с данными.</param>
    /// <param name="c">Позиция в массиве, с которой начинается блок данных.</param>
    /// <param name="e">Длина блока данных.</param>
    /// <param name="f">Уникальный идентификатор, присваиваемый кадру.</param>
    public void ParseBuffer(byte[] b, int c, int e, Guid f, ref long m) {
        RawMPEG4Frame p = ParseMpeg4Frame(b, c, e, f, ref m);

        if(p != null) {
            FrameHandler(p);
        }
    }

    protected RawMPEG4Frame ParseMpeg4Frame(byte[] b, int c, int e, Guid f, ref long m) {
        RawMPEG4Frame p = null;

        // Если блок данных не содержит заголовок, то выход
        if(b == null || e < 4 || b.Length - c < e) {
            return p;
        }

        // The fourth byte of a chunk is read as its start code type, so every chunk must begin
        // with a four-byte start code.
        int s = b[c + 3]; // Заголовок

        // 0xB0, 0xB5, 0x20 — 0x2F
        bool isHeader = s == 176 || s == 181 || (s >= 32 && s <= 47);

        if(isHeader) {
            bool t = false;

            if(s == 0xB0) {
                // A header is copied only when its bytes differ from the stored copy. Repeated
                // identical headers therefore leave the codec configuration as it is.
                if(ByteSearch.RangeEquals(VisualObjectSequenceData, 0, VisualObjectSequenceData == null ? 0 : VisualObjectSequenceData.Length, b, c, e) == false) {
                    VisualObjectSequenceData = new byte[e];
                    Array.Copy(b, c, VisualObjectSequenceData, 0, e);

                    t = true;
                }
            }
            else if(s == 0xB5) {
                if(ByteSearch.RangeEquals(VisualObjectData, 0, VisualObjectData == null ? 0 : VisualObjectData.Length, b, c, e) == false) {
                    VisualObjectData = new byte[e];
                    Array.Copy(b, c, VisualObjectData, 0, e);

                    t = true;
                }
            }
            else {
                if(ByteSearch.RangeEquals(VideoObjectLayerData, 0, VideoObjectLayerData == null ? 0 : VideoObjectLayerData.Length, b, c, e) == false) {
                    VideoObjectLayerData = new byte[e];
                    Array.Copy(b, c, VideoObjectLayerData, 0, e);

                    t = true;
                }
            }

            // The configuration is rebuilt only after a header has changed and all three headers
            // are present and non-empty.
            if(t && VisualObjectSequenceData != null && VisualObjectData != null && VideoObjectLayerData != null && VisualObjectSequenceData.Length != 0 && VisualObjectData.Length != 0 && VideoObjectLayerData.Length != 0) {
                BuildCodecConfigData();
            }

            return p;
        }

        // Data that arrives before a complete configuration is dropped, so no frame can be built
        // without its initialization data.
        if(CodecConfigData == null) {
            return p;
        }

        // Добавляет субкадр в массив текущих субкадров
        PendingChunks.Add(new ByteSearch.ByteSegment(b, c, e));

        // Если кадр видео, то вычисление на основе заголовка типа кадра видео
        if(s == 0xB6) {
            // A frame start with no fifth byte cannot give a frame type. Its chunk stays pending
            // and is joined to the next frame.
            if(e < 5) {
                return p;
            }

            // Определение типа кадра в лице I SLICE, P SLICE, B SLICE
            int x = (b[c + 4] >> 6);

            switch(x) {
                // P - Slice
                case 1: {
                    // Predicted frames are discarded until the first key frame, because they
                    // cannot be decoded without one.
                    if(AwaitingKeyFrame == false) {
                        var @as = new RawMPEG4PFrame();
                        @as.UndecodedRefData = AssembleFrameData(false);
                        PendingChunks.Clear();

                        p = CheckGovLimit(@as);
                    }
                    else {
                        // P - Slice до I - Slice нам ни к чему
                        PendingChunks.Clear();
                    }

                    break;
                }

                // I - Slice
                case 0: {
                    var y = new RawMPEG4IFrame();
                    y.UndecodedRefData = AssembleFrameData(true);

                    p = PrepareKeyFrame(y);

                    // From here on, predicted frames are accepted until Reset is called.
                    AwaitingKeyFrame = false;
                    break;
                }
                // B - Slice
                case 2: {
                    // B frames are not supported. The pending chunks are dropped before this throws.
                    PendingChunks.Clear();
                    throw new Exception("Неверный тип КАДРА : тип кадра = B");
                }
                default: {
                    PendingChunks.Clear();
                    throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
                }
            }

            // Очищаем массив субкадров 
            PendingChunks.Clear();
        }

        return p;
    }

    /// <summary>
    /// A key frame starts a new group, so the count of predicted frames is reset to zero.
    /// </summary>
    protected RawMPEG4IFrame PrepareKeyFrame(RawMPEG4IFrame b) {
        GovCounter = 0L;
        b.SpecInitData = CodecConfigData;

        return b;
    }

    protected RawMPEG4PFrame CheckGovLimit(RawMPEG4PFrame b) {
        // Counts predicted frames since the last key frame. The method throws once the count goes
        // past the configured maximum.
        if(++GovCounter > CameraSettings.MaxGovSize) {
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }

        return b;
    }
}
