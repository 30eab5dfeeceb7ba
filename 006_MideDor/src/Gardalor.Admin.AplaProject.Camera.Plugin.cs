/*
 * Registers one camera model with the host and supplies the classes used once a device of that
 * model is connected. Ti6000Plugin records the model name in a shared registry when the type
 * loads. On Initialize it gets registration info and attaches a discovery-kit factory whose
 * verifier is given a regular expression for the device's vendor field. LiveFrameSubStream
 * requests snapshots in a loop and passes frames raised by its decoder to the base class handler.
 * The SNMP device classes differ only in the OID lists they query, and they share SnmpDeviceBase's
 * mapping between raw mirror values and 0/1 states.
 */
using System;
using System.Collections.Generic;

using System.Net;
using System.Xml.Serialization;

using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Discovery;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.Web;

using System.Text.RegularExpressions;

using System.Threading;

using MideDor.Manufacturers.Common;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.Discovery;

using MideDor.Manufacturers.Common.Snmp;
using MideDor.Manufacturers.Common.Discovery;
using MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.Discovery;
using MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp;


public class Ti6000Plugin : IPlugin
{
    public const String AplaTI6000WD_NETGUID = "0DFA3F9B-4EEE-45CD-B242-121A65E464F9";    
    public const String BrandName = "TrueIP";
    public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();
    /// <summary>
    /// Matches a quoted Vendor key, any whitespace around the colon, and a quoted value equal to
    /// one of the two spellings in the pattern, ignoring case; the quotes are part of the match, so
    /// an unquoted value fails.
    /// </summary>
    private static readonly Regex CiscoDeviceTypeVendorNameRegEx = new Regex(@"Vendor\""\s*:\s*\""((Apla)|(Alpa))\""", RegexOptions.IgnoreCase);
   
    
    /// <summary>
    /// Runs once, before the type is first used, so ModelNames is filled before Initialize reads
    /// it.
    /// </summary>
    static Ti6000Plugin()
    {
        ModelNames.Add(new Guid(AplaTI6000WD_NETGUID), "TI-6000WD");

        foreach (Guid g in ModelNames.Keys)
        {            
            DeviceTypeRegistry.RegisterModel(g, ModelNames[g]);
        }
    }

    public Guid Id
    {
        // A new Guid is parsed on every call, but always from the same literal, so the plugin's
        // identity stays fixed.
        get { return new Guid("9F26FFCA-5AA2-4595-A8F5-5D50D16CD7DD"); }
    }

    public String Name 
    {
        get { return BrandName;} 
    }

    public String SoftwareVendor
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host) 
    {
        GetApplaTI6000WDRegInfo(host);  
    }

    private void GetApplaTI6000WDRegInfo(IPluginHost host)
    {
        Guid devTypeNetGuid = new Guid(AplaTI6000WD_NETGUID);

        DevType_RegInfo Vm5020RegInfo = TrueIpRegistrar.GetDevType_RegInfo(host, devTypeNetGuid, BrandName, ModelNames[devTypeNetGuid]);

        // The delegate is stored, not run; each call builds a new discovery kit with its own
        // discovery implementation, vendor verifier and fixed default credential.
        Vm5020RegInfo.GetDiscoveryKit = delegate()
        {
            return new DeviceDiscoveryKit(new BelravioDiscoveryImpl(), new VendorDeviceVerificator(CiscoDeviceTypeVendorNameRegEx, BelravioPriority.TrueIp), new NetworkCredential("admin", "admin"));
        };      

    }
}



// ---------- источник изображений ----------
class LiveFrameSubStream : FrameProviderBase2
{
    public LiveFrameSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    private ArchiveFrameDecoder _aplaFrameGetter;
    
    /// <summary>
    /// Only connects the decoder to the base handler and reports success; the first snapshot
    /// request comes from VideoRecievingCycle.
    /// </summary>
    protected override bool StartVideoStream(CancellationToken cancellationToken) 
    {                      
        _aplaFrameGetter = new ArchiveFrameDecoder(_subParams);
        _aplaFrameGetter.OnFrameReceived += OnVideoFrameReceived;

        return true;
    }

    protected override void StopCapture() 
    {            
        // Unsubscribing stops the decoder from calling OnVideoFrameReceived after capture ends.
        _aplaFrameGetter.OnFrameReceived -= OnVideoFrameReceived;
    }

    protected override void VideoRecievingCycle(CancellationToken cancellationToken)
    {
        // One forwarder per cycle, reused by every request in the loop.
        ChunkForwarder t = new ChunkForwarder();

        DelayTimer sendKeepAliveMessageTimer = new DelayTimer(2000);

        // Each pass sends one asynchronous snapshot request, then blocks on the timer built with
        // 2000, so requests repeat at that pace; abort and cancellation are checked only between
        // passes, so exit can lag by up to one wait.
        while (!IsAbortSet && !cancellationToken.IsCancellationRequested)
        {            
            _aplaFrameGetter.InitiateAsyncImageRequestCommand(ImageRequestType.Snapshot, true, t);
            sendKeepAliveMessageTimer.WaitForTimeout();
        }
    }
}


//------------AplaTI6000WD-model-----------// 
class SnmpDeviceVariantA : SnmpDeviceBase
{
    public SnmpDeviceVariantA()
    {
        // Five image-size OIDs with suffixes .0 to .4. BELRAVIO_VbXXXF uses the first three of the same
        // table.
        ImageSizeQueries = new SnmpOID[] 
            {
                new SnmpOID("1.3.6.1.4.1.42019.4.2.2.1.1.2.0"),
                new SnmpOID("1.3.6.1.4.1.42019.4.2.2.1.1.2.1"),
                new SnmpOID("1.3.6.1.4.1.42019.4.2.2.1.1.2.2"),
                new SnmpOID("1.3.6.1.4.1.42019.4.2.2.1.1.2.3"),
                new SnmpOID("1.3.6.1.4.1.42019.4.2.2.1.1.2.4"),
            };

        // A single quality OID here, where BELRAVIO_VbXXXF queries nine (.0 to .8).
        ImageQualityQueries = new SnmpOID[]
            {                
                new SnmpOID("1.3.6.1.4.1.42019.4.2.3.1.1.2.0"),
            };
    }         
}

/// <summary>
/// Uses the same SnmpDeviceBase behaviour as SnmpDeviceVariantA; only the OID arrays set here
/// differ.
/// </summary>
class BELRAVIO_VbXXXF : SnmpDeviceBase
{
    public BELRAVIO_VbXXXF()
    {
        ImageSizeQueries = new SnmpOID[] 
            {
                new SnmpOID("1.3.6.1.4.1.42019.4.2.2.1.1.2.0"),
                new SnmpOID("1.3.6.1.4.1.42019.4.2.2.1.1.2.1"),
                new SnmpOID("1.3.6.1.4.1.42019.4.2.2.1.1.2.2")                
            };

        ImageQualityQueries = new SnmpOID[]
            {                
                new SnmpOID("1.3.6.1.4.1.42019.4.2.3.1.1.2.0"),
                new SnmpOID("1.3.6.1.4.1.42019.4.2.3.1.1.2.1"),
                new SnmpOID("1.3.6.1.4.1.42019.4.2.3.1.1.2.2"),
                new SnmpOID("1.3.6.1.4.1.42019.4.2.3.1.1.2.3"),
                new SnmpOID("1.3.6.1.4.1.42019.4.2.3.1.1.2.4"),
                new SnmpOID("1.3.6.1.4.1.42019.4.2.3.1.1.2.5"),
                new SnmpOID("1.3.6.1.4.1.42019.4.2.3.1.1.2.6"),
                new SnmpOID("1.3.6.1.4.1.42019.4.2.3.1.1.2.7"),
                new SnmpOID("1.3.6.1.4.1.42019.4.2.3.1.1.2.8"),
            };
    }
}


class SnmpDeviceBase : IoBoard 
{
    /// <summary>
    /// Raw SNMP values for the mirror setting; the overrides below translate them to and from the
    /// 0/1 states.
    /// </summary>
    private const int MirrorOnValue = 2;
    private const int MirrorOffValue = 1;

    /// <summary>
    /// Protected, so only derived classes are created, and each starts on SNMP version 1 unless its
    /// own constructor changes _snmpVersion.
    /// </summary>
    protected SnmpDeviceBase()
    {
        _snmpVersion = ProtocolVersionCode.V1;
    }

    public override int GetSoftMirrorState(MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp.Types.IntegerTypeWrapper value)
    {
        
        return SmoothOn( value);
        
    }

    public override MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp.Types.IntegerTypeWrapper GetSoftMirrorSnmpValue(SnmpOID objectID, int newState)
    {
        // Only 1 counts as on: newState 1 gives 2, while 0 or any other number, such as 5, gives
        // 1.
        int tmp = (newState == 1) ? MirrorOnValue : MirrorOffValue; 
        return new MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp.Types.IntegerTypeWrapper(tmp);
    }   

    public override int RecalculateResultSurceLevel(MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp.Types.IntegerTypeWrapper value)
    {
        return SmoothOn(value);
    }

    static  int SmoothOn(MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp.Types.IntegerTypeWrapper ivalue)
    {
        // A raw 2 gives 1, and a raw 1 or any unexpected value, such as 0 or 3, gives 0, so
        // writing state 1 and reading it back returns 1.
        var isOn = ivalue.Value == MirrorOnValue;
        return isOn ?  1 : 0;        
    }

}

class SnmpOutputDevice : DigitalIoAdapter
{
    public SnmpOutputDevice(IoBoard rm, string sType, int cId, string dId) : base(rm, sType, cId, dId)
    {
        // Marks this adapter as able to answer output-state queries; the other constructor
        // arguments pass unchanged to DigitalIoAdapter.
        OutputCapabilities.OutputsStatesRequestSupported = true;
    } 
}
