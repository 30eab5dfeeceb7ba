/*
 * Registers one camera type with the host and supplies the factory that assembles its streams. The
 * static constructor records the type's name in DeviceNames and DeviceRegistry2. Initialize points
 * the shared logger at the host's logger, then adds a descriptor declaring video, relay output and
 * output-state request capabilities. The descriptor's CreateStream builds a ConfiguredStream with
 * output and input controllers and maps channel stream types to the handler types that serve them.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Configuration.Modules;

namespace CameraStreaming
{
  public class PsiaCameraDriver : DeviceEvents.DeviceDriverBase
  {
    static readonly Dictionary<Guid, string> DeviceNames;
    static PsiaCameraDriver()
    {
      DeviceNames = new Dictionary<Guid, string>();
      DeviceNames.Add(new Guid("CCC8B8FA-E814-4371-86AE-24D74368A675"), "PSIA camera");

      foreach (var item in DeviceNames.Keys)
      {
        StreamHelpers.DeviceRegistry2.Register(item, DeviceNames[item]);
      }
    }

    public Guid Id
    {
      get
      {
        return new Guid("8B9D67C6-BDBC-403A-ADCE-2FC5E263226E");
      }
    }

    public string Name
    {
      get
      {
        return "PSIA";
      }
    }

    public string Manufacturer
    {
      get
      {
        return String.Empty;
      }
    }

    public void Initialize(DeviceEvents.DeviceHost host)
    {
      // Set first, so the shared StreamHelpers.Logger writes to this host's logger.
      StreamHelpers.Logger.Output = host.GetLogger();
      RegisterDeviceTypes(host);
    }

    private void RegisterDeviceTypes(DeviceEvents.DeviceHost host)
    {

      #region Тип камеры

      var descriptor = new DeviceEvents.DeviceDescriptor();
      descriptor.TypeId = new Guid("CCC8B8FA-E814-4371-86AE-24D74368A675");
      // TypeId must already be a key of DeviceNames, and the static constructor adds exactly this
      // ID.
      descriptor.Description = DeviceNames[descriptor.TypeId];
      descriptor.DisplayName = "PSIA camera";
      descriptor.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.OutputRelay | DevType_Capabilities.OutputsStatesRequest;
      descriptor.CreateStream = ((ConnectionParameters conParam, SubStreamParameters[] subParams) =>
        {

          var stream = new StreamHelpers.ConfiguredStream(conParam, subParams)
          {
            //HTTP команды тревожных выходов и дрй
            OutputController = new PsiaOutputController(conParam),
            InputController = new PsiaInputController(conParam)
          };

          stream.StreamHandlers[ChannelStreamTypes.DigitalInputsListener] = typeof(MideDor.DevCon.PSIA.IO.Psia_AlarmSubStream);
          stream.StreamHandlers[ChannelStreamTypes.AlarmListener] = typeof(PsiaOutputHandler);

          // Each configured sub-stream maps both its own channel type and its extra channel type,
          // as given by StreamTypeMapper, to PsiaStreamHandler.
          foreach (var subParam in subParams)
          {
            var channelType = StreamHelpers.StreamTypeMapper.GetChannelType(subParam.StreamType);
            var extraChannelType = StreamHelpers.StreamTypeMapper.GetExtraChannelType(subParam.StreamType);

            stream.StreamHandlers[channelType] = typeof(PsiaStreamHandler);

            stream.StreamHandlers[extraChannelType] = typeof(PsiaStreamHandler);
          }

          return stream;
        });

      host.AddDevice(descriptor);

      #endregion Тип камеры
    }
  }
}
