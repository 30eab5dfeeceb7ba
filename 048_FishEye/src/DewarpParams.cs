/*
 * Six doubles, sequential and 8-byte packed, filled from the active engine's settings block and
 * passed by reference natively.
 */
#pragma warning disable 1591
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct DewarpParams
{
    public double Coefficient1;
    public double Coefficient2;
    public double Coefficient3;
    public double Coefficient4;
    public double Coefficient5;
    public double Coefficient6;
}
