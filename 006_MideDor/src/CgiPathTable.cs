/// <summary>
/// Класс содержит различные обозначения api камер устройства
/// </summary>
internal class CgiPathTable : CgiPaths
{
    /// <summary>
    /// Each override returns a fixed path under /cgi-bin/admin, the same string on every read,
    /// naming the camera's parameter, input and output CGI scripts.
    /// </summary>
    public override string AdminParamPath
    {
        get
        {
            return "/cgi-bin/admin/param";
        }
    }
    public override string InputPath
    {
        get
        {
            return "/cgi-bin/admin/input";
        }
    }
    public override string OutputPath
    {
        get
        {
            return "/cgi-bin/admin/output";
        }
    }
}
