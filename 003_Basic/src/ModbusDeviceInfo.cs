/// <summary>
/// Describes one Modbus unit: its unit id, how many inputs and outputs it has, and the base address
/// of each block. The fields are readonly and set only by the constructor. Two instances are equal
/// when all five values match, and GetHashCode combines the same five values, so equal instances
/// hash alike.
/// </summary>
public class ModbusDeviceInfo
{
    public readonly byte UnitId;

    public readonly ushort InputsCount;

    public readonly ushort OutputsCount;

    public readonly ushort OutputsBaseAddress;

    public readonly ushort InputsBaseAddress;

    /// <summary>
    /// Arguments come as inputs count, inputs base, outputs count, outputs base, which differs from
    /// the field order; swapped ushort arguments still compile.
    /// </summary>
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
        var other = obj as ModbusDeviceInfo;

        if (other == null)
        {
            return false;
        }

        // Every field plays a part in equality, and GetHashCode is overridden to match.
        return other.UnitId == UnitId
            && other.InputsCount == InputsCount
            && other.OutputsCount == OutputsCount
            && other.OutputsBaseAddress == OutputsBaseAddress
            && other.InputsBaseAddress == InputsBaseAddress;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Starts at 17 and multiplies by 31 before adding each field; unchecked lets overflow
            // wrap instead of throwing.
            int hash = 17;
            hash = hash * 31 + UnitId;
            hash = hash * 31 + InputsCount;
            hash = hash * 31 + OutputsCount;
            hash = hash * 31 + OutputsBaseAddress;
            hash = hash * 31 + InputsBaseAddress;
            return hash;
        }
    }
}
