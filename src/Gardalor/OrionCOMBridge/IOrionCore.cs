/*
 * IDispatch-only COM interface: a string command returns a string reply, and events arrive as an
 * untyped object.
 */
using System;
using System.Runtime.InteropServices;

namespace Gardalor.OrionCOMBridge
{
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("30EB1841-5407-11D4-AA1C-00001C031E8C")]
	public interface IOrionCore
	{
		[DispId(1)]
		string DoCommand(string Req);
		[DispId(2)]
		void NewEvent(object Data);
	}
}
