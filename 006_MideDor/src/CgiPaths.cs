/// <summary>
/// Default CGI paths for parameters, inputs and outputs, each overridable by subclasses.
/// </summary>
public class CgiPaths
{
    public virtual string AdminParamPath { get { return "/cgi-bin/admin/param.cgi"; } }
    public virtual string InputPath { get { return "/cgi-bin/io/input.cgi"; } }
    public virtual string OutputPath { get { return "/cgi-bin/io/output.cgi"; } }
}
