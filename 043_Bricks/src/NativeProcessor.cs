/*
 * Declares the Cdecl entry points that act on an existing native object, each taking its handle
 * first. Process reads a FrameInput and writes a ProcessOutput, which DisposeResult also takes
 * together with the same handle; Dispose takes the handle alone.
 */
using System;
using System.Runtime.InteropServices;

internal class NativeProcessor
{

    [DllImport("Bricks.Invokators32.dll", EntryPoint = "Process", CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void Process(IntPtr bricks_object_handle, FrameInput* ptr_image, ProcessOutput* ptr_result);
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "DisposeResult", CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void DisposeResult(IntPtr bricks_object_handle, ProcessOutput* ptr_result);
    /// <summary>
    /// Update returns an UpdateState directly, while GetUpdateResult fills an UpdateResultBuffer
    /// that the caller provides.
    /// </summary>
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "Update", CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe Analysis.Bricks.UpdateState Update(IntPtr bricks_object_handle, UpdateRequest* ptr_result);
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "GetUpdateResult", CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void GetUpdateResult(IntPtr bricks_object_handle, UpdateResultBuffer* ptr_result);
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "Dispose", CallingConvention = CallingConvention.Cdecl)]
    public static extern void Dispose(IntPtr bricks_object_handle);
}
