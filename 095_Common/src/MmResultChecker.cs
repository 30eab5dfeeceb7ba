using System;

using Common.Windows;

internal class MmResultChecker
{
    public static void ThrowIfFailed(Win32Native.Winmm.MmResult result)
    {
        // Any result other than NoError throws, with the result's enum name as message.
        if (result != Win32Native.Winmm.MmResult.NoError)
        {
            throw new Exception(result.ToString());
        }
    }
}
