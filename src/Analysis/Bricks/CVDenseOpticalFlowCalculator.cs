/*
 * Creates the native block by reading the options pointer as ScaledValue, then returns the handle
 * that the native call fills.
 */
using System;

namespace Analysis.Bricks
{
	public sealed class CVDenseOpticalFlowCalculator : OFC
	{
		protected override unsafe nint CreateNativeInstance( RawValue* opt )
		{
			nint handle = default( nint );
			NativeBricksMethods.CreateCVDenseOpticalFlowCalculator( ref handle, ( ScaledValue* )opt );
			return handle;
		}
	}
}
