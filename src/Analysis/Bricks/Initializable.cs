/*
 * Packs the options into a block tagged 0x0F0F0F0F, boxes and pins it, and passes the payload
 * address to CreateNativeInstance. The pin is released afterwards, even if creation throws.
 */
using System.Runtime.InteropServices;

namespace Analysis.Bricks
{
	public abstract class Initializable<OPT> : NativeHandleHolder where OPT : struct
	{
		public virtual unsafe void Initialize( OPT opt )
		{
			var gch = GCHandle.Alloc( MarshalHelper.ToDataBlock<OPT>( opt, 0x0F0F0F0F ),
				GCHandleType.Pinned );
			try
			{
				var ptr = (RawValue*)(MarshalHelper.GetPayloadAddress( gch.AddrOfPinnedObject() )).ToPointer();
				this.NativeHandle = CreateNativeInstance( ptr );
			}
			finally
			{
				gch.Free();
			}
		}
	}
}
