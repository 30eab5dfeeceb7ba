/*
 * Small helpers for call handling: reducing a number to two decimal digits, drawing a random
 * identifier, building a prefixed code string, and logging a state-mismatch error.
 */
using MideDor.DevCon.TrueIP.TI6000WD.Calling;
using System;
using System.Globalization;

public static class CallUtils
{

    private const int MinRandomId = 100000000;
    private const int MaxRandomId = int.MaxValue;
    
    /// <summary>
    /// The remainder keeps the dividend's sign, so 1234 gives 34 but -1234 gives -34, which the
    /// byte cast turns into 222.
    /// </summary>
    public static Byte ModuloHundred(int value)
    {
        return (Byte)(value % 100);
    }

    public static uint NextRandomId()
    {
        return (uint) RandomSource.NextRandom(MinRandomId, MaxRandomId);
    }

    public static String FormatCode(uint number, uint prefix)
    {
        // The prefix is joined as decimal text, so number 5 with prefix 12 gives "125"; for number
        // 0 the trimmed text is empty and only the prefix remains.
        return prefix + number.ToString(CultureInfo.InvariantCulture).TrimStart('0');
    }

    public static void ReportInvalidState(String command, VtCallStationState currentState, VtCallStationState requiredState)
    {
        Logger.LogError(String
            .Format("Попытка отправить {0} из состояния {1}. Требуется состояние {2}", command, currentState, requiredState));
    }
}
