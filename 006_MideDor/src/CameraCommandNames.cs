/// <summary>
/// Holds the CGI script names with the trailing "?" included, so the query string can be appended
/// directly.
/// </summary>
internal struct CameraCommandNames
{
    /// <summary>
    /// Префикс команды установки параметров в cgi интерфейсе камеры
    /// </summary>
    public readonly string SetCommand;

    /// <summary>
    /// Префикс команды запроса параметров в cgi интерфейсе камеры
    /// </summary>
    public readonly string GetCommand;

    private CameraCommandNames(string setCommand, string getCommand)
    {
        SetCommand = setCommand;
        GetCommand = getCommand;
    }

    /// <summary>
    /// Запросы для камер, не поддерживающих команды camget/camset
    /// </summary>
    public static readonly CameraCommandNames
        DefaultCommands = new CameraCommandNames("set?", "get?");

    /// <summary>
    /// Запросы для камер, поддерживающих команды camget/camset
    /// </summary>
    public static readonly CameraCommandNames
        CameraCommands = new CameraCommandNames("camset?", "camget?");
}
