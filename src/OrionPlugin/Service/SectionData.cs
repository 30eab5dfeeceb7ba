namespace OrionPlugin.Service
{
    using System.Collections.Generic;

    using OrionWsdlService;

    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// Данные одного раздела
    /// </summary>
    internal class SectionData
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public SectionData(TSection section, List<TDeviceItem> deviceLoops, List<TDeviceItem> deviceReaders, List<TDeviceItem> deviceRelays)
        {
            // The lists are stored as given, not copied, so later changes by the caller show
            // through; the constructor does not check for null.
            Section = section;
            DeviceLoops = deviceLoops;
            DeviceReaders = deviceReaders;
            DeviceRelays = deviceRelays;
        }

        /// <summary>
        /// Данные раздела
        /// </summary>
        public TSection Section { get; }

        /// <summary>
        /// Считыватели
        /// </summary>
        public List<TDeviceItem> DeviceReaders { get; }

        /// <summary>
        /// Шлейфы
        /// </summary>
        public List<TDeviceItem> DeviceLoops { get; }

        /// <summary>
        /// Реле
        /// </summary>
        public List<TDeviceItem> DeviceRelays { get; }
    }
}
