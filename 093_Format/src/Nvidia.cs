/*
 * Reads NVIDIA GPU temperatures through NvAPI. EnumerateSensors loads the library, lists the
 * physical GPUs and builds one NvidiaGpuSensor per handle. Each sensor's constructor initializes
 * NvAPI and prepares the versioned, fixed-size structures that the native calls fill. Each
 * Read...Temperature call first refreshes the cached native data, trying the thermal query and
 * falling back to the power-policy query. It then picks the value for index 0, 1 or 2 from
 * whichever query succeeded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Decoders.Windows.Format.CodecWrapper.Gpu.NvidiaAPI;

/// <summary>
/// GPU-сенсоры NVIDIA
/// </summary>
public class NvidiaGpuSensor
{
   private readonly PhysicalGpuHandle nvGPUHandle;
   /// <summary>
   /// Set by UpdateSensorValues. At most one of these two flags is true after a refresh, because
   /// the power-policy query runs only when the thermal query fails.
   /// </summary>
   private bool GatheringTemperatureAvailable;
   private bool GatheringPowerPoliciesAvailable;
   private ThermalSettings nvThermalSettings;
   private PowerStatus nvPerfPolicies;
   /// <summary>
   /// True only when the constructor got past NvAPI initialization. Otherwise the object still
   /// exists, but every read returns -1.
   /// </summary>
   private readonly bool enabled;

   /// <summary>
   /// доступен ли текущий объект
   /// </summary>
   public bool IsReady
   {
      get { return enabled; }
   }

   /// <summary>
   /// получить список сенсоров для всех физических GPU
   /// </summary>
   /// <param name="displayName">имя дисплея</param>
   /// <returns></returns>
   public static List<NvidiaGpuSensor> EnumerateSensors(string displayName)
   {
      try
      {
         Int32 nGpuTopologyCount = 0;
         // Room for 64 handles. The native call reports how many it filled through
         // nGpuTopologyCount, which stays 0 if the call is missing or fails, giving an empty list.
         PhysicalGpuHandle[] nvGPUHandle = new PhysicalGpuHandle[64];
         Dictionary<PhysicalGpuHandle, AdapterHandle> tmpPhysical_Display = new Dictionary<PhysicalGpuHandle, AdapterHandle>();
         List<NvidiaGpuSensor> sensors = new List<NvidiaGpuSensor>();
         String errorMessage = null;
         NvApiLibrary.Load(out errorMessage);
         // Because && short-circuits left to right, GPU enumeration runs before the display
         // checks. The handle count is therefore set even when displayName is empty or the display
         // functions are missing; only the display-to-GPU mapping is skipped.
         if (NvApiLibrary.NvAPI_EnumPhysicalGPUs != null && NvApiLibrary.NvAPI_EnumPhysicalGPUs(nvGPUHandle, out nGpuTopologyCount) == 0
            && NvApiLibrary.NvAPI_GetAssociatedNvidiaDisplayHandle != null && NvApiLibrary.NvAPI_GetPhysicalGPUsFromDisplay != null && !String.IsNullOrEmpty(displayName))
         {
            AdapterHandle display = new AdapterHandle();
            StringBuilder shit = new StringBuilder(displayName);
            if (NvApiLibrary.NvAPI_GetAssociatedNvidiaDisplayHandle(shit, ref display) == 0)
            {
               UInt32 count = 0;
               PhysicalGpuHandle[] physical = new PhysicalGpuHandle[64];
               if (NvApiLibrary.NvAPI_GetPhysicalGPUsFromDisplay(display, physical, out count) == 0)
               {
                  for (Int32 idx = 0; idx < count; ++idx)
                  {
                     // A GPU handle listed more than once is added only the first time, since
                     // PhysicalGpuHandle compares by its wrapped pointer under default struct
                     // equality.
                     if (!tmpPhysical_Display.ContainsKey(physical[idx]))
                        tmpPhysical_Display.Add(physical[idx], display);
                  }
               }
            }
         }
         for (int i = 0; i < nGpuTopologyCount; ++i)
         {
            AdapterHandle display;
            tmpPhysical_Display.TryGetValue(nvGPUHandle[i], out display);
            sensors.Add(new NvidiaGpuSensor(nvGPUHandle[i]));
         }
         return sensors;
      }
      catch (Exception e)
      {
         LogManager.Exception(e, "wuiehfiwps");
         // Callers get null, not an empty list, when anything in the enumeration throws.
         return null;
      }
   }

   public NvidiaGpuSensor(PhysicalGpuHandle g)
   {
      try
      {
         nvGPUHandle = g;
         String errorMessage;
         // A nonzero status counts as failure. The exception is caught below and logged, and
         // enabled stays false.
         if (NvApiLibrary.NvAPI_Initialize(nvGPUHandle, out errorMessage) != 0)
            throw new Gardalor.GardalorException("Не удалось получить доступ к NvAPI");
         nvThermalSettings = new ThermalSettings();
         nvThermalSettings.Version = NvApiLibrary.GPU_THERMAL_SETTINGS_VER;
         nvThermalSettings.Sensors = new ThermalSensorEntry[8];
         nvPerfPolicies = new PowerStatus();
         nvPerfPolicies.Version = NvApiLibrary.GPU_POWER_STATUS_VER;
         // The lengths 8 and 33 match the SizeConst values declared on ThermalSettings and
         // PowerStatus, which are the fixed lengths the marshaller copies.
         nvPerfPolicies.Values = new UInt32[33];
         enabled = true;
      }
      catch (Exception e)
      {
         LogManager.Exception(e, "Не удалось получить доступ к NvAPI");
      }
   }

   public int ReadCoreTemperature()
   {
      UpdateSensorValues();
      return NvidiaSensorTemperatureUpdate(0);
   }

   public int ReadBoardTemperature()
   {
      UpdateSensorValues();
      return NvidiaSensorTemperatureUpdate(1);
   }

   public int ReadMemoryTemperature()
   {
      UpdateSensorValues();
      return NvidiaSensorTemperatureUpdate(2);
   }

   private void UpdateSensorValues()
   {
      try
      {
         // Both flags are cleared first, so a failed refresh leaves neither source marked as
         // available.
         GatheringTemperatureAvailable = false;
         GatheringPowerPoliciesAvailable = false;
         if (IsReady && NvApiLibrary.NvAPI_GPU_GetThermalSettings != null && NvApiLibrary.NvAPI_GPU_GetThermalSettings(nvGPUHandle, ref nvThermalSettings) == 0)
         {
            GatheringTemperatureAvailable = true;
         }
         else if (IsReady && NvApiLibrary.NvAPI_GPU_ClientPowerPoliciesGetStatus != null && NvApiLibrary.NvAPI_GPU_ClientPowerPoliciesGetStatus(nvGPUHandle, ref nvPerfPolicies) == 0)
         {
            GatheringPowerPoliciesAvailable = true;
         }
      }
      catch (Exception e)
      {
         LogManager.Exception(e, "не удалось обновить значение сенсора NvAPI");
      }
   }

   private UInt32 GetPerfPolicy(Int32 param)
   {
      UInt32 res = 0;
      // Maps index 0, 1 or 2 to Values[2], Values[6] or Values[10], a stride of four. Any other
      // index throws ArgumentException.
      if (param == 0)
         res = nvPerfPolicies.Values[2];
      else if (param == 1)
         res = nvPerfPolicies.Values[6];
      else if (param == 2)
         res = nvPerfPolicies.Values[10];
      else
         throw new ArgumentException();
      return res;
   }

   private Int32 NvidiaSensorTemperatureUpdate(Int32 param)
   {
      // Example: the thermal query succeeded but Sensors[1].IsEnabled is false. The power-policy
      // flag is then false too, so ReadBoardTemperature returns -1.
      if (GatheringTemperatureAvailable && nvThermalSettings.Sensors[param].IsEnabled)
         return nvThermalSettings.Sensors[param].Temperature;
      else if (GatheringPowerPoliciesAvailable)
         return (Int32)(GetPerfPolicy(param));

      return -1;
   }
}

struct AdapterHandle
{
   public readonly IntPtr Handle;
}

public struct PhysicalGpuHandle
{
   private readonly IntPtr Handle;
}

/// <summary>
/// Native layouts: fields are sequential with Pack = 8, and ByValArray and ByValTStr fields are
/// inlined at their SizeConst length rather than stored as pointers.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
struct ClockInfo
{
   public UInt32 Version;
   [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
   public UInt32[] Values;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
struct PowerStatus
{
   public UInt32 Version;
   [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
   public UInt32[] Values;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
struct ValueRange
{
   public int Minimum;
   public int Maximum;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
struct SensorTableRow
{
   public int Slot0;
   public int Slot1;
   public int Slot2;
   public int Slot3;
   public int Slot4;
   public int Slot5;
   public int Slot6;
   public int Slot7;
   public int Slot8;
   public int Slot9;
   public int Slot10;
   public int Slot11;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
struct ThermalSettings
{
   public UInt32 Version;
   public UInt32 Flags;
   [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
   public ThermalSensorEntry[] Sensors;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
struct SensorTable
{
   public UInt32 Version;
   public UInt32 Count;
   [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
   public SensorTableRow[] Rows;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
struct RawBuffer
{
   public UInt32 Version;
   [MarshalAs(UnmanagedType.ByValArray, SizeConst = 288)]
   public UInt32[] Data;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
struct ThermalSensorDescriptor
{
   public NvThermalController Controller;
   public UInt32 MinValue;
   public UInt32 MaxValue;
   public UInt32 DefaultValue;
   public NvThermalTarget Target;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
struct ThermalSensorEntry
{
   /// <summary>
   /// A bool in a sequential struct marshals by default as a four-byte Win32 BOOL, so each entry
   /// takes eight bytes.
   /// </summary>
   public bool IsEnabled;
   public Int32 Temperature;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
struct DriverInfo
{
   public UInt32 Version;
   public UInt32 Revision;
   public UInt32 Size;
   [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
   public string Name;
   [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
   public string Description;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
struct ThermalSensorGroup
{
   public UInt32 Version;
   public UInt32 Count;
   [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
   public ThermalSensorDescriptor[] Descriptors;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
struct RangeTable
{
   public UInt32 Version;
   [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
   public ValueRange[] Ranges;
}
