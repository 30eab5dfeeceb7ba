/*
 * Registers one camera model with the host and supplies the objects used to discover it on the
 * network. The static constructor fills ModelsNames with a single GUID-to-name pair and registers
 * each pair with DeviceTypeRegistry. This happens before Initialize can run, so the later
 * ModelsNames lookup finds its key. Initialize builds the device type registration through
 * CameraRegistration and attaches a discovery-kit factory. That factory combines a finder, a
 * vendor regex filter and a fixed credential.
 */
using System;
using System.Collections.Generic;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.Discovery;
using Gardalor.IpDevices.Registration;
using System.Net;
using System.Text.RegularExpressions;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone;
using Gardalor;
using BelravioFinder = DHDiscovery3;
using RegexDiscoveryFilter = MideDor.RegexDiscoveryFilter;

public class BelravioPlugin : IPlugin
{
    public const string TrueIpModelGuid = "0DFA3F9B-4EEE-45CD-B242-121A65E464F9";
    public const string BrandName = "TrueIP";

    public static Dictionary<Guid, string> ModelsNames;
    /// <summary>
    /// A static constructor runs once, before the first use of the type, so the models are known to
    /// DeviceTypeRegistry before any plugin instance registers them with the host.
    /// </summary>
    static BelravioPlugin()
    {
        //----------= Добавление доступных моделей =----------
        ModelsNames = new Dictionary<Guid, string>();
        ModelsNames.Add(new Guid(TrueIpModelGuid), "TI-6000WD");

        //Регистрация всех доступных моделей
        foreach (var model in ModelsNames.Keys)
            DeviceTypeRegistry.RegisterModel(model, ModelsNames[model]);
    }

    public Guid Id
    {
        get { return new Guid("9F26FFCA-5AA2-4595-A8F5-5D50D16CD7DD"); }
    }
    /// <summary>
    /// Matches the text Vendor" followed by a colon and one of two quoted spellings, ignoring case
    /// and any spaces around the colon; for example, Vendor": "alpa" matches.
    /// </summary>
    private static readonly Regex VendorExtractor = new Regex(@"Vendor""\s*:\s*""((Apla)|(Alpa))""", RegexOptions.IgnoreCase);

    public string Name
    {
        //Возвращает имя плагина, чтобы потом показывать пользователю
        get { return BrandName; }
    }
    public string HardwareVendor => "Macroscop";

    public void Initialize(IPluginHost host)
    {
        this.RegisterBelravioKIT6_13x0WD2_I2S(host);
    }

    #region IPLUGIN
    private void RegisterBelravioKIT6_13x0WD2_I2S(IPluginHost host)
    {
        Guid devGuid = new Guid(TrueIpModelGuid);
        DevType_RegInfo devRegInfo = CameraRegistration.CreateDevTypeRegistration(host, devGuid, BelravioPlugin.ModelsNames[devGuid], BrandName);

        // The lambda runs each time the kit is requested, so every call gets a new finder, filter
        // and credential instead of sharing them.
        devRegInfo.GetDiscoveryKit = () =>
        {
            var finder = new BelravioFinder();
            var verificator = new RegexDiscoveryFilter(VendorExtractor, BelravioPriority.TrueIp);
            NetworkCredential credential = new NetworkCredential("admin", "admin");

            return new SingleFinderDiscoveryKit(finder, verificator, credential);
        };
    }
    #endregion
}
