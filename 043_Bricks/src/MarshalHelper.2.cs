/*
 * Packs a struct into an ExplicitLayoutBlock as its marshaled bytes starting at Flag, followed
 * directly by a 4-byte int type tag, and stores the struct size in Left. UnpackStructure and
 * ValidateStructure read the tag back at Flag plus that size, so both sides must use the same type
 * tag; a mismatch throws MarshalingException.
 */
using System;

public static class MarshalHelper
{
    private static int ReadInt32(ExplicitLayoutBlock data, int offset)
    {
        unsafe
        {
            // The offset counts bytes from Flag, not ints, because Flag is addressed as a byte.
            int* ptr = (int*)(&data.Flag + offset);
            return *ptr;
        }
    }

    public static ExplicitLayoutBlock PackStructure<T>(T what, int type) where T : struct
    {
        int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
        // Structures over 120 bytes are rejected before anything is written.
        if(size > 120)
        {
            throw new MarshalingException("marshaling data size exceeds max allowed DT");
        }

        ExplicitLayoutBlock data = new ExplicitLayoutBlock() { Left = size };
        unsafe
        {
            byte* structPtr = &data.Flag;
            {
                IntPtr ptrStruct = new IntPtr(structPtr);
                System.Runtime.InteropServices.Marshal.StructureToPtr(what, ptrStruct, true);
            }

            {
                byte[] typeptr = System.BitConverter.GetBytes(type);               
                // The tag goes right after the struct bytes, where the readers look for it.
                IntPtr ptrType = new IntPtr(structPtr + size);
                System.Runtime.InteropServices.Marshal.Copy(typeptr, 0, ptrType, typeptr.Length);
            }
        }

        return data;
    }

    public static T UnpackStructure<T>(ExplicitLayoutBlock data, int type) where T : struct
    {
        int structSize = data.Left;
        T what = new T();
        unsafe
        {
            byte* structPtr = &data.Flag;
            what = (T)System.Runtime.InteropServices.Marshal.PtrToStructure(new IntPtr(structPtr), typeof(T));

            byte[] guidptr = new byte[4];
            System.Runtime.InteropServices.Marshal.Copy(new IntPtr(structPtr + structSize), guidptr, 0, guidptr.Length);
            // The tag is read and compared here; use ValidateStructure to also check the size.
            int ptrType = System.BitConverter.ToInt32(guidptr, 0);
            if(type != ptrType)
            {
                throw new MarshalingException("data type mismatch");
            }
        }

        return what;
    }

    public static System.IntPtr GetDataPointer(System.IntPtr ptr)
    {
        unsafe
        {
            byte* structPtr = (byte*)ptr;
            // Skips the first 4 bytes of the memory the pointer refers to.
            return new IntPtr(structPtr + 4);
        }
    }

    public static void ValidateStructure<T>(ref ExplicitLayoutBlock data, int type) where T : struct
    {
        int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
        // The recorded size is checked first, so the tag is then read at the offset this T would
        // have used.
        if(size != data.Left)
        {
            throw new MarshalingException("structure size mismatch");
        }

        int ptrType = ReadInt32(data, size);
        if(type != ptrType)
        {
            throw new MarshalingException("data type mismatch");
        }
    }
}
