/// <summary>
/// Identifies a Modbus unit and where its discrete inputs and coils start in its address space.
/// </summary>
public class ModbusDeviceInfo
{
    public readonly byte UnitId;

    public readonly ushort InputsCount;

    public readonly ushort OutputsCount;

    public readonly ushort OutputsBaseAddress;

    public readonly ushort InputsBaseAddress;

    public ModbusDeviceInfo(byte unitId, ushort inputsCount, ushort inputsBaseAddress, ushort outputsCount, ushort outputsBaseAddress)
    {
        InputsCount = inputsCount;
        OutputsCount = outputsCount;
        OutputsBaseAddress = outputsBaseAddress;
        UnitId = unitId;
        InputsBaseAddress = inputsBaseAddress;
    }

    public override bool Equals(object obj)
    {
        var item = obj as ModbusDeviceInfo;

        if (item == null)
        {
            return false;
        }

        // InputsBaseAddress plays no part in equality, and GetHashCode is not overridden to match.
        return item.UnitId == UnitId
            && item.InputsCount == InputsCount
            && item.OutputsCount == OutputsCount
            && item.OutputsBaseAddress == OutputsBaseAddress;
    }
}
