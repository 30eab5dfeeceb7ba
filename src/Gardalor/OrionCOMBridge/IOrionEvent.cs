/*
 * Dual COM interface with one callback, dispatch ID 1, that receives an untyped command object.
 */
using System;
using System.Runtime.InteropServices;

namespace Gardalor.OrionCOMBridge
{
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("DD5CC8BA-B327-4293-92F2-BD89702FC0DE")]
	public interface IOrionEvent
	{
		[DispId(1)]
		void OnCommVideoCl(object Comm);
	}
}
