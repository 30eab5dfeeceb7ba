/*
 * Packs a struct into an ExplicitBlock with a size header and a trailing int tag, and unpacks or
 * checks such blocks. ToDataBlock stores the struct's marshaled size in Header, copies the struct
 * starting at Flag, then writes the tag straight after those bytes. FromDataBlock and
 * ValidateDataBlock read the tag back at that same offset, so Header is what locates the tag.
 * Callers pin the returned block and hand native code the address GetPayloadAddress gives.
 */
using System;
using System.Runtime.InteropServices;

public class MarshalingException : Exception
{
	public MarshalingException(string message) : base("Analysis System data marshaling error: " + message)
	{ }
}

public static class MarshalHelper
{
	/// <summary>
	/// Returns the int stored lenghtMarker bytes past Flag, which is where ToDataBlock writes the
	/// tag.
	/// </summary>
	private static unsafe int ReadDataTypeIdentifier( ExplicitBlock a, int lenghtMarker )
	{
		var sizePtr = ( int* )( &a.Flag + lenghtMarker );
		return *sizePtr;
	}

	public static unsafe ExplicitBlock ToDataBlock<T0>( T0 st, int dataTypeIdentifier ) where T0 : struct
	{
		int structSize = Marshal.SizeOf<T0>();
		// The limit is inclusive. For example, a 16-byte struct gives Header 16, fills bytes 0–15
		// from Flag and puts the tag at bytes 16–19.
		if ( structSize > 120 )
			throw new MarshalingException( "marshaling data size exceeds max allowed DT" );

		var result = new ExplicitBlock { Header = structSize };
		var startOfMemberPtr = &result.Flag;
		IntPtr structPointer = (IntPtr)startOfMemberPtr;
		Marshal.StructureToPtr( st, structPointer, true );

		byte[] sizeBytes = BitConverter.GetBytes( dataTypeIdentifier );
		structPointer = (IntPtr)( startOfMemberPtr + structSize );
		Marshal.Copy( sizeBytes, 0, structPointer, sizeBytes.Length );

		return result;
	}

	/// <summary>
	/// The tag is read back here and compared with dataTypeIdentifier; a mismatch throws.
	/// </summary>
	public static unsafe T0 FromDataBlock<T0>( ExplicitBlock converter, int dataTypeIdentifier ) where T0 : struct
	{
		var structSize = converter.Header;

		T0 result = new T0();
		var startOfMemberPtr = &converter.Flag;
		result = ( T0 )Marshal.PtrToStructure( (IntPtr)startOfMemberPtr, typeof( T0 ) );
		byte[] sizeBytes = new byte[ 4 ];
		Marshal.Copy( (IntPtr)( startOfMemberPtr + structSize ), sizeBytes, 0, sizeBytes.Length );

		if ( BitConverter.ToInt32( sizeBytes, 0 ) != dataTypeIdentifier )
			throw new MarshalingException( "data type mismatch" );

		return result;
	}

	public static unsafe IntPtr GetPayloadAddress( IntPtr ptr )
	{
		var bytePtr = (byte*)( void*)ptr;
		return (IntPtr)( bytePtr + 4 );
	}

	/// <summary>
	/// Unlike FromDataBlock, which takes Header as stored, this first requires Header to equal
	/// Marshal.SizeOf&lt;T0&gt;() and only then reads the tag at that offset.
	/// </summary>
	public static void ValidateDataBlock<T0>( ref ExplicitBlock converter, int dataTypeIdentifier ) where T0 : struct
	{
		var structSize = Marshal.SizeOf<T0>();
		if ( structSize != converter.Header )
			throw new MarshalingException( "structure size mismatch" );

		var structTypeId = ReadDataTypeIdentifier( converter , structSize );
		if ( dataTypeIdentifier != structTypeId )
			throw new MarshalingException( "data type mismatch" );
	}
}
