namespace Gardalor.Monitoring
{
    /// <summary>
    /// Функции какала.
    /// </summary>
    public enum ChFuncTypes
    {
        /// <summary>
        /// Живое видео.
        /// </summary>
        RTMainVideo,

        /// <summary>
        /// Архивное видео.
        /// </summary>
        ArchiveVideo,

        /// <summary>
        /// Живой звук.
        /// </summary>
        RTSound,

        /// <summary>
        /// Архивный звук.
        /// </summary>
        ArchiveSound,

        /// <summary>
        /// Ввод-вывод.
        /// </summary>
        IO,
    }

    /// <summary>
    /// Состояние функции канала.
    /// </summary>
    public enum ChFuncStates
    {
        /// <summary>
        /// неизвестно - например в случае, когда сервер, считающий показатель
        /// не видит вообще этот канал, тогда виджет на этом сервере должен видно неизвестное состояние 
        /// работы какой либо функции этого канала и этого сервера.
        /// </summary>
        Unknown,

        /// <summary>
        /// отключено - если функция отключена в настройках канала
        /// </summary>
        Off,
        
        /// <summary>
        /// в порядке.
        /// </summary>
        Ok,
        
        /// <summary>
        /// в ошибке.
        /// </summary>
        Error,
    };
}
