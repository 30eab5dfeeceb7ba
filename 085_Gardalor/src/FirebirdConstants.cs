/// <summary>
/// Константы для работы с БД (Firebird вариант).
/// </summary>
internal class FirebirdConstants
{
    #region - Константы для использования при подключении к БД и работе с ней.

    /// <summary>
    /// The code strings below are only constant identifiers; their meaning comes from the code that
    /// uses them.
    /// </summary>
    public const string Fdb0Code = "FDB0";

    public const string Fdb1Code = "FDB1";
    public const string Fdb2Code = "FDB2";
    public const string FdbUCode = "FDBU"; 

    public const string FdbMfCode = "FDBMF";

    /// <summary>
    /// Путь, по котором установлен Firebird.
    /// </summary>
    public const string FirebirdInstallPath = @"C:\Program Files\Firebird\Firebird_2_5\";
    //   Адрес в реестре [HKEY_LOCAL_MACHINE\SOFTWARE\Firebird Project\Firebird Server\Instances] - Значение по умолчанию("C:\Program Files\Firebird\Firebird_2_5\")

    /// <summary>
    /// Строка для обозначения CRPT-последовательности.
    /// </summary>
    public const string CrptCode = "CRPT";

    /// <summary>
    /// Строка для обозначения BKP-последовательности.
    /// </summary>
    public const string BackupCode = "BKP";

    /// <summary>
    /// Строка для обозначения RST-последовательности.
    /// </summary>
    public const string RestoreCode = "RST";


    /// <summary>
    /// Строка для обозначения delta-последовательности.
    /// </summary>
    public const string DeltaCode = "delta";

    /// <summary>
    /// Ветвь хранения настроек Firebird в реестре
    /// </summary>
    public static readonly System.String FirebirdServerInstancesPath = CommonTools.RegistryKey.RegistryKeyLocation.Hklm.ToKeyPath() + @"\Firebird Project\Firebird Server\Instances\";
    #endregion
}
