/*
 * `DatabaseBackupManager` runs backup and restore routines over a shared `DbManagerCollection`. A
 * collection `Changed` or a `BackupFailed` starts a single background restore thread, which stops
 * the managers and the backup, restores the DB files and then restarts everything. A WinAPI error
 * only requests that the backup stop. The file also declares an exception type and a
 * timestamp-then-id comparison for `FramePartLink`.
 */
using System;
using System.Threading;

using Gardalor;
using Gardalor.Archiving;
using Gardalor.Util.ThreadUtility;

internal class DatabaseBackupManager
{
	private readonly BackupManager m_backupRoutine;
	private readonly DatabaseRestoreManager m_restoreRoutine;
	private readonly IMcLogger m_logger;
	private readonly DbManagerCollection m_dbManagers;
	private Thread m_restoreThread;
	/// <summary>
	/// This stays true after a restore that did not report success, so `IsRestoreRunning` keeps
	/// returning true.
	/// </summary>
	private bool m_restoreInProgress;
	/// <summary>
	/// This blocks a second restore thread until the current one finishes.
	/// </summary>
	private bool m_restoreQueued;

	public bool IsRestoreRunning
	{
		get
		{
			lock (m_syncRoot)
				return m_restoreInProgress;
		}
	}

	private readonly object m_syncRoot = new object();

	public DatabaseBackupManager(IArchiveService archiveService, ArchiveConfig ar, DbManagerCollection dbManagers, ArchiveDrivesService drivesService)
	{
		FirebirdBackupHandler databaseBackupContext = new FirebirdBackupHandler(archiveService, ar, drivesService);
		m_dbManagers = dbManagers;
		m_backupRoutine = new BackupManager(databaseBackupContext, dbManagers);
		m_restoreRoutine = new DatabaseRestoreManager(databaseBackupContext, dbManagers);
		m_dbManagers.Changed += TryStartRestoreThread;
		m_backupRoutine.BackupFailed += TryStartRestoreThread;
		m_backupRoutine.WinApiErrorOccurred += OnWinApiErrorOccurred;
		m_logger = LoggerFactory.GetLogger("DatabaseBackup");
	}

	public void Resume()
	{
		m_backupRoutine.BeginBackupping();
	}

	public void Start()
	{
		// Only requests that the backup routine stop.
		m_backupRoutine.RequestStop();
	}

	private void TryStartRestoreThread()
	{
		lock (m_syncRoot)
		{
			if (m_restoreQueued)
				return;
			m_restoreQueued = true;
			m_restoreInProgress = true;
		}
		m_restoreThread = new Thread(RestoreDbCollectionFirebirdWithCheck) { Name = "DatabaseRestoreRoutine", IsBackground = true };
		m_restoreThread.Start();
	}

	private void RestoreDbCollectionFirebirdWithCheck()
	{
		bool allowResetRestoreInProgress = false;
		try
		{
			ThreadUtility.EnterBackgroundProcessingMode();
			// The stop waits' results are ignored, so the restore goes ahead even if a wait times
			// out. The restore itself gets 15 minutes (900000 ms).
			m_dbManagers.WaitForStop(30000);
			m_backupRoutine.WaitStopped(30000);

			allowResetRestoreInProgress = m_restoreRoutine.RestoreDbFiles(15 * 60 * 1000);
		}
		catch (Exception exception)
		{
			m_logger.LogException(exception, $"Непредвиденная ошибка в процессе восстановления БД");
		}
		finally
		{
			try
			{
				// This restart runs even after an exception. `Resume` also re-arms the
				// collection's `Changed` event.
				m_dbManagers.Flush();
				m_dbManagers.Resume();
				m_backupRoutine.BeginBackupping();
			}
			catch (Exception exception)
			{
				m_logger.LogException(exception, $"Не удалось запустить dbManagerKeeper или dbBackupManager");
			}
			lock (m_syncRoot)
			{
				// Clearing the queued flag lets a later failure start a new restore. The
				// in-progress flag is cleared only on success.
				m_restoreQueued = false;
				if (allowResetRestoreInProgress)
					m_restoreInProgress = false;
			}
		}
	}

	private void OnWinApiErrorOccurred()
	{
		Start();
	}
}

namespace Gardalor.Archiving
{
	[Serializable]
	[GardalorSerializable]
	partial class DbManagerAlreadyStartedException : Exception { }
}

static partial class FramePartLinkExtensions
{
	/// <summary>
	/// Orders by `timestmp`, breaking ties by `id`. For example, (5, 2) sorts before (5, 7), and
	/// both sort before (6, 1).
	/// </summary>
	public static int CompareByTimestampThenId(this FramePartLink l1, FramePartLink l2)
	{
		if (l1.timestmp < l2.timestmp)
			return -1;
		else if (l1.timestmp == l2.timestmp)
			return l1.id.CompareTo(l2.id);
		else
			return 1;
	}
}
