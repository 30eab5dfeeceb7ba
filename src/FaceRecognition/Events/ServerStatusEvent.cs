/*
 * Defines an abstract RawEvent base that holds one ErrorOccurred flag, plus ten subclasses that
 * each pass a constant flag to it. NnEngineNotInitializedEvent, NnEngineInitializeFailedEvent,
 * FdbLoadErrorEvent, LowFpsWarningEvent and GpuNotWorkingEvent pass true, and the other five pass
 * false. CacheLoadingEvent also carries a progress value and LowFpsWarningEvent a frame rate. The
 * engine-state and GPU subclasses carry DistributeEventOnArchiveServer; the cache, database and
 * low-FPS events do not.
 */
namespace FaceRecognition.Events
{
    using System;
    using System.Runtime.InteropServices;
    using Gardalor.RealTimeFrameProviding;


    /// <summary>
    /// Event for communication between server and client.
    /// </summary>
    [GardalorSerializable]
    [Serializable]
    public abstract class ServerStatusEvent : RawEvent
    {
        /// <summary>
        /// Set once by the base constructor; no member changes it afterwards.
        /// </summary>
        readonly bool _errorOccurred;

        /// <summary>
        /// Protected, so only subclasses choose the flag, and each one fixes it with a constant.
        /// </summary>
        protected ServerStatusEvent(bool errorOccurred)
        {
            _errorOccurred = errorOccurred;
        }

        public bool ErrorOccurred => _errorOccurred;
    }

    /// <summary>
    /// ПО не инициализировано.
    /// </summary>
    [GardalorSerializable]
    [Serializable, Guid("E97CAE89-CAAB-4D30-A656-33C1E64645F8")]
    [DistributeEventOnArchiveServer]
    public class NnEngineNotInitializedEvent : ServerStatusEvent
    {
        /// <summary>
        /// Initializes a new instance of <see cref="NnEngineNotInitializedEvent" />.
        /// </summary>
        public NnEngineNotInitializedEvent()
                : base(true)
        {
        }
    }

    /// <summary>
    /// ПО инициализировано.
    /// </summary>
    [GardalorSerializable]
    [Serializable]
    [Guid("D6950428-BDE4-4324-B71E-5113CD324939")]
    [DistributeEventOnArchiveServer]
    public class NnEngineInitializedEvent : ServerStatusEvent
    {
        /// <summary>
        /// A success state, so the flag is false.
        /// </summary>
        public NnEngineInitializedEvent()
                : base(false)
        {
        }
    }

    /// <summary>
    /// ПО начала инициализироваться.
    /// </summary>
    [GardalorSerializable]
    [Serializable]
    [Guid("2AAFD0F3-339A-46B5-9A15-6FA742416999")]
    [DistributeEventOnArchiveServer]
    public class NnEngineInitializingEvent : ServerStatusEvent
    {
        /// <summary>
        /// Initialization in progress is not counted as an error.
        /// </summary>
        public NnEngineInitializingEvent()
                : base(false)
        {
        }
    }

    /// <summary>
    /// Кеш загружен.
    /// </summary>
    [GardalorSerializable]
    [Serializable]
    [Guid("7004D7C3-0641-4582-B7EA-062067A3D740")]
    public class CacheLoadedEvent : ServerStatusEvent
    {
        public CacheLoadedEvent()
                : base(false)
        {
        }
    }

    /// <summary>
    /// Кеш начал грузиться.
    /// </summary>
    [GardalorSerializable]
    [Serializable]
    [Guid("3F580957-CE6A-4ED2-B076-B300D4D1664F")]
    public class CacheLoadingEvent : ServerStatusEvent
    {
        /// <summary>
        /// Stored exactly as given; the code does not check its range.
        /// </summary>
        readonly double _progress;

        public double Progress => _progress;

        public CacheLoadingEvent(double progress)
                : base(false)
        {
            _progress = progress;
        }
    }

    /// <summary>
    /// Ошибка при инициализации ПО.
    /// </summary>
    [GardalorSerializable]
    [Serializable]
    [Guid("0960C339-05A8-4451-A78A-57E34441F14C")]
    [DistributeEventOnArchiveServer]
    public class NnEngineInitializeFailedEvent : ServerStatusEvent
    {
        /// <summary>
        /// Reports a failure, like NnEngineNotInitializedEvent, so the flag is true.
        /// </summary>
        public NnEngineInitializeFailedEvent()
                : base(true)
        {
        }
    }

    /// <summary>
    /// Ошибка в базе данных.
    /// </summary>
    [GardalorSerializable]
    [Serializable]
    [Guid("1AC6DD27-64C7-4D99-B177-8463D8172361")]
    public class FdbLoadErrorEvent : ServerStatusEvent
    {
        public FdbLoadErrorEvent()
                : base(true)
        {
        }
    }

    /// <summary>
    /// Ошибка в базе данных исправлена.
    /// </summary>
    [GardalorSerializable]
    [Serializable]
    [Guid("E5747DB2-5408-43F0-9444-9564CF48D137")]
    public class FdbLoadErrorFixedEvent : ServerStatusEvent
    {
        /// <summary>
        /// Counterpart of FdbLoadErrorEvent, which passes true; this one passes false.
        /// </summary>
        public FdbLoadErrorFixedEvent()
                : base(false)
        {
        }
    }

    /// <summary>
    /// Низкая частота кадров.
    /// </summary>
    [GardalorSerializable]
    [Serializable]
    [Guid("851E3D79-0820-4C06-A576-CDDA818BC42A")]
    public class LowFpsWarningEvent : ServerStatusEvent
    {
        readonly double _fps;

        /// <summary>
        /// A warning counts as an error here: ErrorOccurred is true, and the given rate is kept in
        /// Fps.
        /// </summary>
        public LowFpsWarningEvent(double fps)
                : base(true)
        {
            _fps = fps;
        }

        public double Fps => _fps;
    }

    /// <summary>
    /// Отсутствует вычислительное GPU.
    /// </summary>
    [GardalorSerializable]
    [Serializable]
    [Guid("94AB04C0-14B3-49BA-B240-4DD41635ED31")]
    [DistributeEventOnArchiveServer]
    public class GpuNotWorkingEvent : ServerStatusEvent
    {
        /// <summary>
        /// Passes true, like the other failure events.
        /// </summary>
        public GpuNotWorkingEvent()
                : base(true)
        {
        }
    }
}
