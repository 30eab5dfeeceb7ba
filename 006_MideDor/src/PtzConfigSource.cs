/*
 * Form-based PTZ controller whose only change is the fixed /form/setPTZCfg path returned by
 * PtzPath.
 */
using Gardalor.RealTimeFrameProviding;


internal class PtzConfigSource: FormPtzController
{
    private const string PtzConfigPath = "/form/setPTZCfg";
    public PtzConfigSource(ConnectionParameters conParams): base(conParams)
	{
	}


    public override string PtzPath
    {
        get
        {
            return PtzConfigPath;
        }
    }
}
