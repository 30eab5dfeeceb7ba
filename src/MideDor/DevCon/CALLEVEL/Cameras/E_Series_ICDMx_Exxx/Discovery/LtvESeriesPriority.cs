namespace MideDor.DevCon.CALLEVEL.Cameras.E_Series_ICDMx_Exxx.Discovery
{
    /// <summary>
    /// 006 LtvCameraPlugin.cs gives its E-series camera verificator LtvCamESeries and its NVR-E verificator LtvNvrESeries.
    /// The discovery order of an LTV E-series camera and recorder that answer the same broadcast. The verificators sort by
    /// the value, lowest first; the plainest order is the plug-in's, camera before recorder.
    /// </summary>
    public enum LtvESeriesPriority
    {
        LtvCamESeries = 0,
        LtvNvrESeries = 1,
    }
}
