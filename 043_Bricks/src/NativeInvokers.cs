using System;
using System.Runtime.InteropServices;
using Analysis.Bricks;

internal class NativeInvokers
{
    [DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl)]
    unsafe public static extern void Process(IntPtr SelfPtr, ValueHolder* inputdata, IdHolder* resd);
    //Освобождение памяти - согласно нашим гайдлайнам с каждым обратным возвратом памяти должны быть такие функции
    [DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl)]
    unsafe public static extern void DisposeResult(IntPtr SelfPtr, IdHolder* resd);

    [DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl)]
    unsafe public static extern UpdateState Update(IntPtr SelfPtr, ElementNode* inputdata);
    [DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl)]
    unsafe public static extern void GetUpdateResult(IntPtr SelfPtr, IdOwner* resd);

    /// <summary>
    /// Полностью(!) отвязывает неуправляемые ресурсы, если они прежде были привязаны.
    /// </summary>
    [DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void Dispose(IntPtr SelfPtr);

}
