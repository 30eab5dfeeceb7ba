/*
 * Pairs a drive archive store with a list of native handles and a recovery status slot that
 * callers set later.
 */
using System.Collections.Generic;

internal class DriveHandleSet
{
	/// <summary>
	/// Диск
	/// </summary>
	private readonly DriveArchiveStore _drive;

	/// <summary>
	/// Дескрипторы
	/// </summary>
	private readonly System.Collections.Generic.List<System.IntPtr> _handles;

	/// <summary>
	/// Null until it is assigned through Status.
	/// </summary>
	private IndexlessFileRecovery _status;

	public DriveArchiveStore Drive
	{
		get
		{
			return _drive;
		}
	}

	public System.Collections.Generic.List<System.IntPtr> Handles
	{
		get
		{
			return _handles;
		}
	}

	public IndexlessFileRecovery Status
	{
		get
		{
			return _status;
		}

		set
		{
			_status = value;
		}
	}

	public DriveHandleSet(DriveArchiveStore drive, List<System.IntPtr> handles)
	{
		_drive = drive;
		// The caller's list is stored by reference, so later changes to it show through Handles.
		_handles = handles;
	}
}
