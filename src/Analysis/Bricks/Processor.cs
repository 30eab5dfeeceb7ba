/*
 * Runs one native processing step on managed data. Process packs the input into a block tagged
 * 0x10F0F0F0 and a default OUTPT into a block tagged 0x1FFF0000, pins both, and passes their
 * payload addresses to NativeInvokers.Process. It then checks the output block's size and tag and
 * converts the result read through the output pointer. DisposeResult repacks an earlier result the
 * same way and hands it to NativeInvokers.DisposeResult.
 */
using System.Runtime.InteropServices;

namespace Analysis.Bricks
{
	unsafe public abstract class Processor <OPT, INPT, OUTPT> : Initializable<OPT> where OPT : struct where INPT : struct where OUTPT : struct
	{
		protected abstract unsafe SafeData<OUTPT> ConvertResult( IdHolder* resptr );

		public virtual unsafe SafeData<OUTPT> Process( SafeData<INPT> data)
		{
			var gch = GCHandle.Alloc( MarshalHelper.ToDataBlock<INPT>( data.Target, 0x10F0F0F0 ),
				GCHandleType.Pinned );

			try
			{
				var inData = (ValueHolder*)(MarshalHelper.GetPayloadAddress( gch.AddrOfPinnedObject() )).ToPointer();
				var outData = new OUTPT();

				var outputDataPkg = MarshalHelper.ToDataBlock<OUTPT>( outData, 0x1FFF0000 );
				var pinnedOutPkg = GCHandle.Alloc( outputDataPkg, GCHandleType.Pinned );

				try
				{
					var resultPtr = (IdHolder*)(MarshalHelper.GetPayloadAddress( pinnedOutPkg.AddrOfPinnedObject() )).ToPointer();
					NativeInvokers.Process( this.NativeHandle, inData, resultPtr );

					MarshalHelper.ValidateDataBlock<OUTPT>( ref outputDataPkg, 0x1FFF0000 );
					// ConvertResult reads through resultPtr before the finally block releases the
					// output pin. After that, the input pin is freed.
					return this.ConvertResult( resultPtr );
				}
				finally
				{
					pinnedOutPkg.Free();
				}
			}
			finally
			{
				gch.Free();
			}
		}
		
		public virtual unsafe void DisposeResult( SafeData<OUTPT> res )
		{
			var resultDataPkg = MarshalHelper.ToDataBlock<OUTPT>( res.Target, 0x1FFF0000 );
			var pinnedResultPkg = GCHandle.Alloc( resultDataPkg, GCHandleType.Pinned );

			try
			{
				var resultPtr = (IdHolder*)(MarshalHelper.GetPayloadAddress( pinnedResultPkg.AddrOfPinnedObject() )).ToPointer();
				NativeInvokers.DisposeResult( this.NativeHandle, resultPtr );

				MarshalHelper.ValidateDataBlock<OUTPT>( ref resultDataPkg, 0x1FFF0000 );
			}
			finally
			{
				pinnedResultPkg.Free();
			}
		}
	}

}
