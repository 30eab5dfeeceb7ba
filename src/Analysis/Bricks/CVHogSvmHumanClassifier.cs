/*
 * Creates the native human classifier block by reading the options pointer as TimedRegion, then
 * returns the handle that the native call fills.
 */
using System;

namespace Analysis.Bricks
{
	public sealed class CVHogSvmHumanClassifier : ClassificationProcessor
	{
		protected override unsafe nint CreateNativeInstance( RawValue* opt )
		{
			nint handle = default( nint );
			NativeBricksMethods.CreateCVHogSvmHumanClassifier( ref handle, ( TimedRegion* )opt );
			return handle;
		}
	}
}
