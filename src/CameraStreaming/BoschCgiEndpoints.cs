/*
 * Supplies the fixed admin CGI paths for parameter, input and output access through the
 * CgiEndpoints overrides.
 */
namespace CameraStreaming
{
    internal class BoschCgiEndpoints : CgiEndpoints
    {
        public override string ParamPath()
        {
            return "/cgi-bin/admin/param";
        }
        public override string InputPath()
        {
            return "/cgi-bin/admin/input";
        }
        public override string OutputPath()
        {
            return "/cgi-bin/admin/output";
        }
    }
}
