namespace CommonTools.RegistryKey
{
    /// <summary>
    /// Режим работы с реестром: HKEY_LOCAL_MACHINE\Software (Software) или HKEY_LOCAL_MACHINE\System (System)
    /// </summary>
    public enum RegistryKeyLocationMode
    {
        /// <summary>
        /// HKEY_LOCAL_MACHINE\Software
        /// </summary>
        Software = 0,
        /// <summary>
        /// HKEY_LOCAL_MACHINE\System
        /// </summary>
        System = 1,
        /// <summary>
        /// The product's key, by the product's id (the brand's key)
        /// </summary>
        Id = 2,
    }

    /// <summary>
    /// Режим работы с версией ОС: 32 или 64 бит
    /// </summary>
    public enum RegistryWowVersion
    {
        /// <summary>
        /// Операционная система не определена
        /// </summary>
        Default = 0,
        /// <summary>
        /// ОС имеет разрядность 32 или 64 бит
        /// </summary>
        Wow = 1,
        /// <summary>
        /// The 32-bit programs' view of a 64-bit system (Wow6432Node).
        /// </summary>
        Version32 = 2,
        /// <summary>
        /// The system's own view.
        /// </summary>
        Version64 = 3
    }
}
