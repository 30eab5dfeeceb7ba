/// <summary>Управление файлами БД архива</summary>
public interface IDbFileManager
{
	/// <summary>Архивирует файл с текущими архивными данными</summary>
	/// <param name="dbFile">Архивный файл</param>
	/// <param name="timeoutMs">Количество миллисекунд, в течении которых применяется метод</param>
	void BackupFile(IOptionsProvider dbFile, int timeoutMs = 0);

	/// <summary>Действия по возобновлению при фиксации файла для восстановления</summary>
	/// <param name="dbFile">Архивный файл</param>
	/// <param name="timeoutMs">Количество миллисекунд, в течении которых применяется метод</param>
	void RestoreFile(IOptionsProvider dbFile, int timeoutMs = 0);

	/// <summary>Действия по блокадосвобождению</summary>
	/// <param name="dbFile">Архивный файл</param>
	/// <param name="timeoutMs">Количество миллисекунд, в течении которых применяется метод</param>
	void UnlockFile(IOptionsProvider dbFile, int timeoutMs = 0);

	/// <summary>Действия по блокированию файла в связи с резервным копированием</summary>
	/// <param name="dbFile">Архивный файл</param>
	/// <param name="timeoutMs">Количество миллисекунд, в течении которых применяется метод</param>
	void FixateFile(IOptionsProvider dbFile, int timeoutMs = 0);

	/// <summary>
	/// Reports whether the file is locked, as set by FixateFile and released by UnlockFile.
	/// </summary>
	bool IsFileLocked(IOptionsProvider p0);

	/// <summary>
	/// Reports whether the file has been fixated for backup.
	/// </summary>
	bool IsFileFixated(IOptionsProvider p0);

	/// <summary>
	/// Marks the file so that a later restore picks it up. FinalizeFileRestore completes that
	/// restore.
	/// </summary>
	void MarkFileForRestore(IOptionsProvider p0);

	/// <summary>Действия для полного возобновления, выполнения после восстановления файла</summary>
	/// <param name="dbFile">Архивный файл</param>
	bool FinalizeFileRestore(IOptionsProvider dbFile);

	/// <summary>Проверить доступность каталога BSS в связи с тем, что он может находится на удалённом ресурсе.</summary>
	/// <param name="bssFolderPath">Путь к каталогу BSS</param>
	/// <param name="message">Сообщение об ошибке</param>
	bool TryResolvePath(string bssFolderPath, out string message);

	/// <summary>
	/// Reports whether the file is ready for use.
	/// </summary>
	bool IsFileReady(IOptionsProvider p0);

	/// <summary>
	/// Reports whether the file is in use by an operation that is still running.
	/// </summary>
	bool IsFileBusy(IOptionsProvider p0);
}
