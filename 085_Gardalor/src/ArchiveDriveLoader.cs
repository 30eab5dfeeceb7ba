/*
 * Works out, at startup, which archive drives are usable and loads them into the archive.
 * LoadLogicDrivesConfigs matches each configured drive to an ArchiveLogicDrive.xml file on disk.
 * It looks in the configured folder, then the default archive folder, then on every other ready
 * drive, and sets each entry's DriveStatus. The caller's foundDriveGuids and foundDriveNames lists
 * act as shared claim registers across both of its loops, so a second entry for the same id or
 * drive name is flagged as a duplicate. LoadLogicDrivesFromDisks relies on those statuses: it
 * loads only entries marked Correct, raises one problem event for all the others, and then
 * initializes the archive. The other methods convert older config files into the current format
 * and log free space.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Localization;
using Strings = Localization.Strings;

/// <summary>
/// Stateless static helpers. Everything they read or change comes in through parameters: the
/// settings objects, the claim lists and the archive config are all mutated in place.
/// </summary>
public class ArchiveDriveLoader
{
	/// <summary>
	/// Runs two passes. The first covers entries in archiveDrivesList that already have a DriveId
	/// and must find a matching file. The second covers entries in drivesList with an empty
	/// DriveId, which take their id from an existing file or get a new archive. Because the first
	/// pass runs first, identified drives claim their ids and names before unidentified ones.
	/// Within each list, the earlier entry wins a duplicate.
	/// </summary>
	public static void LoadLogicDrivesConfigs(ArchiveDrivesService archiveDrivesService, List<ArchiveDriveSettings> archiveDrivesList, List<ArchiveDriveSettings> drivesList, List<Guid> foundDriveGuids, List<string> foundDriveNames, Gardalor.Archiving.ArchiveConfig archiveConfig, Guid ringId)
	{
		foreach (ArchiveDriveSettings archiveDriveSettings in archiveDrivesList)
		{
			try
			{
				// Entries with an empty id are skipped here. Only the second loop handles such
				// entries.
				if (archiveDriveSettings.DriveId != Guid.Empty)
				{
					LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Начинаем обработку логического диска: {0} (DriveId = {1}, DriveType = {2}, DrivePath = {3}, MaxArchiveSize = {4} Mb, MinFreeSpace = {5} Mb).", new object[]
					{
						archiveDriveSettings.DriveName,
						archiveDriveSettings.DriveId,
						archiveDriveSettings.DriveType.ToString(),
						archiveDriveSettings.Path,
						archiveDriveSettings.MaxArchiveSize,
						archiveDriveSettings.MinFreeSpace
					}));
					// An id claimed by an earlier entry marks this one as a duplicate. No search
					// is made for it and nothing is added to the claim lists.
					if (foundDriveGuids.Contains(archiveDriveSettings.DriveId))
					{
						LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format(Strings.GardalorServer.IncorrectConfigArchiveDriveDublicate, archiveDriveSettings.DriveName, archiveDriveSettings.DriveId));
						archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveDublicateId;
					}
					else
					{
						bool configFound = false;
						try
						{
							// Path.Combine joins drive, folder and file name. For example, "D:\"
							// plus "Archive" gives "D:\Archive\ArchiveLogicDrive.xml". A rooted
							// Path would discard DriveName.
							string configPath = Path.Combine(archiveDriveSettings.DriveName, archiveDriveSettings.Path, "ArchiveLogicDrive.xml");
							// If another entry already claimed this drive name, both own-drive
							// lookups are skipped and only the scan of other drives below can
							// match.
							if (!foundDriveNames.Contains(archiveDriveSettings.DriveName))
							{
								if (ArchiveFileHelper.FileExists(configPath))
								{
									ArchiveLogicDriveConfig archiveLogicDriveConfig = ArchiveLogicDriveConfig.Deserialize(configPath, configPath);
									// A file matches only if its ArchiveLogicDriveId equals the
									// entry's id. A file with an empty ArchiveId is first stamped
									// with this archive's id and saved, so an unowned drive is
									// adopted. A file owned by a different archive is left
									// unmatched.
									if (archiveLogicDriveConfig != null && archiveDriveSettings.DriveId == archiveLogicDriveConfig.ArchiveLogicDriveId)
									{
										if (archiveLogicDriveConfig.ArchiveId == Guid.Empty)
										{
											archiveLogicDriveConfig.ArchiveId = archiveConfig.ArchiveId;
											archiveLogicDriveConfig.Serialize();
										}
										if (archiveLogicDriveConfig.ArchiveId == archiveConfig.ArchiveId)
										{
											LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Нашли файл конфигурации логического диска: {0}", configPath));
											configFound = true;
										}
									}
								}
								// Fallback to the default archive folder on the same drive. On a
								// match, the entry's Path is switched to that folder and the
								// file's ArchiveBaseDirectory is rewritten, so every later
								// Path.Combine points there.
								if (!configFound)
								{
									configPath = Path.Combine(archiveDriveSettings.DriveName, ArchivePathDefaults.GetDefaultArchiveFolder(), "ArchiveLogicDrive.xml");
									if (ArchiveFileHelper.FileExists(configPath))
									{
										ArchiveLogicDriveConfig archiveLogicDriveConfig = ArchiveLogicDriveConfig.Deserialize(configPath, configPath);
										if (archiveLogicDriveConfig != null && archiveDriveSettings.DriveId == archiveLogicDriveConfig.ArchiveLogicDriveId)
										{
											if (archiveLogicDriveConfig.ArchiveId == Guid.Empty)
											{
												archiveLogicDriveConfig.ArchiveId = archiveConfig.ArchiveId;
												archiveLogicDriveConfig.Serialize();
											}
											if (archiveLogicDriveConfig.ArchiveId == archiveConfig.ArchiveId)
											{
												LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Нашли файл конфигурации логического диска в папке по умолчанию: {0}", configPath));
												configFound = true;
												archiveDriveSettings.Path = ArchivePathDefaults.GetDefaultArchiveFolder();
												archiveLogicDriveConfig.ArchiveBaseDirectory = Path.Combine(archiveDriveSettings.DriveName, ArchivePathDefaults.GetDefaultArchiveFolder());
												archiveLogicDriveConfig.Serialize();
											}
										}
									}
								}
							}
							// Last resort: look for the same file on every drive the service
							// reports. This lets a volume whose drive name changed be followed.
							if (!configFound)
							{
								IEnumerable<DriveInfo> drives = archiveDrivesService.GetDrives();
								if (drives != null)
								{
									foreach (DriveInfo driveInfo in drives)
									{
										// Drives that are not ready within the timeout, or whose
										// name is already claimed, are skipped. The entry's own
										// drive is scanned again unless it was claimed.
										if (DriveChecker.IsDriveReady(driveInfo, 60000) && !foundDriveNames.Contains(driveInfo.Name))
										{
											if (!configFound)
											{
												// On each drive the configured folder is tried
												// before the default folder. The break on a match
												// stops the scan at the first drive found.
												configPath = Path.Combine(driveInfo.Name, archiveDriveSettings.Path, "ArchiveLogicDrive.xml");
												if (ArchiveFileHelper.FileExists(configPath))
												{
													ArchiveLogicDriveConfig archiveLogicDriveConfig = ArchiveLogicDriveConfig.Deserialize(configPath, configPath);
													if (archiveLogicDriveConfig != null && archiveDriveSettings.DriveId == archiveLogicDriveConfig.ArchiveLogicDriveId)
													{
														if (archiveLogicDriveConfig.ArchiveId == Guid.Empty)
														{
															archiveLogicDriveConfig.ArchiveId = archiveConfig.ArchiveId;
															archiveLogicDriveConfig.Serialize();
														}
														if (archiveLogicDriveConfig.ArchiveId == archiveConfig.ArchiveId)
														{
															LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Нашли файл конфигурации логического диска на другом диске: {0}", configPath));
															configFound = true;
															// The entry takes the name of the drive where the
															// file was found. That name is the one added to
															// foundDriveNames below.
															archiveDriveSettings.DriveName = driveInfo.Name;
															archiveLogicDriveConfig.ArchiveBaseDirectory = Path.Combine(driveInfo.Name, archiveDriveSettings.Path);
															archiveLogicDriveConfig.Serialize();
															break;
														}
													}
												}
											}
											if (!configFound)
											{
												configPath = Path.Combine(driveInfo.Name, ArchivePathDefaults.GetDefaultArchiveFolder(), "ArchiveLogicDrive.xml");
												if (ArchiveFileHelper.FileExists(configPath))
												{
													ArchiveLogicDriveConfig archiveLogicDriveConfig = ArchiveLogicDriveConfig.Deserialize(configPath, configPath);
													if (archiveLogicDriveConfig != null && archiveDriveSettings.DriveId == archiveLogicDriveConfig.ArchiveLogicDriveId)
													{
														if (archiveLogicDriveConfig.ArchiveId == Guid.Empty)
														{
															archiveLogicDriveConfig.ArchiveId = archiveConfig.ArchiveId;
															archiveLogicDriveConfig.Serialize();
														}
														if (archiveLogicDriveConfig.ArchiveId == archiveConfig.ArchiveId)
														{
															LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Нашли файл конфигурации логического диска на другом диске в папкепо умолчанию: {0}", configPath));
															configFound = true;
															archiveDriveSettings.DriveName = driveInfo.Name;
															archiveDriveSettings.Path = ArchivePathDefaults.GetDefaultArchiveFolder();
															archiveLogicDriveConfig.ArchiveBaseDirectory = Path.Combine(driveInfo.Name, ArchivePathDefaults.GetDefaultArchiveFolder());
															archiveLogicDriveConfig.Serialize();
															break;
														}
													}
												}
											}
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							// Any exception in the search is reported and leaves configFound
							// false. The entry then falls through to the diagnosis below instead
							// of aborting the loop.
							LoggerFactory.ReportException(ex, "arfd;dffdeodfofdpp");
						}
						// Only a matched entry is marked Correct and claims its id and its
						// possibly updated drive name.
						if (configFound)
						{
							archiveDriveSettings.DriveStatus = ArchiveDriveStatus.Correct;
							foundDriveGuids.Add(archiveDriveSettings.DriveId);
							foundDriveNames.Add(archiveDriveSettings.DriveName);
						}
						else
						{
							// Diagnosis of an unmatched entry. driveExists becomes true if any
							// ready drive has the same root directory as the archive folder,
							// compared case-insensitively through ToUpper. An exception in this
							// lookup leaves it false, which reports the drive as not found.
							bool driveExists = false;
							try
							{
								IEnumerable<DriveInfo> drives = archiveDrivesService.GetDrives();
								DirectoryInfo archiveDirectory = new DirectoryInfo(Path.Combine(archiveDriveSettings.DriveName, archiveDriveSettings.Path));
								foreach (DriveInfo drive in drives)
								{
									if (DriveChecker.IsDriveReady(drive, 60000) && drive.RootDirectory.ToString().ToUpper() == archiveDrivesService.GetDriveInfo(archiveDirectory.FullName).RootDirectory.ToString().ToUpper())
									{
										driveExists = true;
									}
								}
							}
							catch (Exception ex)
							{
								LoggerFactory.ReportException(ex, "");
							}
							if (!driveExists)
							{
								LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format(Strings.GardalorServer.IncorrectConfigArchiveDriveNotExists, archiveDriveSettings.DriveName, archiveDriveSettings.DriveId));
								archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveNotFound;
							}
							else if (foundDriveNames.Contains(archiveDriveSettings.DriveName))
							{
								LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format(Strings.GardalorServer.IncorrectConfigArchiveDriveNameDublicate, archiveDriveSettings.DriveName, archiveDriveSettings.DriveId));
								archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveNameDublicate;
							}
							else
							{
								// The drive exists and its name is free, so the status is chosen
								// from the file at the configured path. A null deserialization
								// means blocked or corrupted, a different drive id or foreign
								// archive id means not matching, and a missing file means not
								// existing.
								string existingConfigPath = Path.Combine(archiveDriveSettings.DriveName, archiveDriveSettings.Path, "ArchiveLogicDrive.xml");
								if (ArchiveFileHelper.FileExists(existingConfigPath))
								{
									ArchiveLogicDriveConfig existingConfig = ArchiveLogicDriveConfig.Deserialize(existingConfigPath, existingConfigPath);
									if (existingConfig != null)
									{
										if (archiveDriveSettings.DriveId == existingConfig.ArchiveLogicDriveId)
										{
											// As in the search, an empty ArchiveId is adopted and
											// saved before the comparison. Only a foreign
											// non-empty id yields NotMatch.
											if (existingConfig.ArchiveId == Guid.Empty)
											{
												existingConfig.ArchiveId = archiveConfig.ArchiveId;
												existingConfig.Serialize();
											}
											if (existingConfig.ArchiveId != archiveConfig.ArchiveId)
											{
												LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format(Strings.GardalorServer.IncorrectConfigArchiveDriveConfFilesNotMatch, archiveDriveSettings.DriveName, archiveDriveSettings.DriveId));
												archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveConfigFilesNotMatch;
											}
										}
										else
										{
											LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format(Strings.GardalorServer.IncorrectConfigArchiveDriveConfFilesNotMatch, archiveDriveSettings.DriveName, archiveDriveSettings.DriveId));
											archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveConfigFilesNotMatch;
										}
									}
									else
									{
										LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format(Strings.GardalorServer.IncorrectConfigArchiveDriveConfFilesBlockedOrCorrupted, archiveDriveSettings.DriveName, archiveDriveSettings.DriveId));
										archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveConfigFilesBlockedOrCorrupted;
									}
								}
								else
								{
									LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format(Strings.GardalorServer.IncorrectConfigArchiveDriveConfFilesNotExists, archiveDriveSettings.DriveName, archiveDriveSettings.DriveId));
									archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveConfigFilesNotExists;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Each entry has its own catch, so one failing entry is logged and reported and
				// the loop moves on to the next.
				LoggerFactory.GetLogger("ArchiveActions").LogException(ex, "arfdjsdsidsisi");
				LoggerFactory.ReportException(ex, "arfdjsdsidsisi");
			}
		}
		// Second pass, over entries without an id. Each one either takes the id stored in its
		// folder's file or, if no file exists, gets a new logical drive created with a fresh Guid.
		foreach (ArchiveDriveSettings driveSettings in drivesList)
		{
			try
			{
				if (driveSettings.DriveId == Guid.Empty)
				{
					LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Начинаем обработку логического диска: {0} (DriveId = {1}, DriveType = {2}, DrivePath = {3}, MaxArchiveSize = {4} Mb, MinFreeSpace = {5} Mb).", new object[]
					{
						driveSettings.DriveName,
						driveSettings.DriveId,
						driveSettings.DriveType.ToString(),
						driveSettings.Path,
						driveSettings.MaxArchiveSize,
						driveSettings.MinFreeSpace
					}));
					bool configValid = false;
					try
					{
						// The continue skips the status resolution below, since the duplicate-name
						// status is already final.
						if (foundDriveNames.Contains(driveSettings.DriveName))
						{
							LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format(Strings.GardalorServer.IncorrectConfigArchiveDriveNameDublicate, driveSettings.DriveName, driveSettings.DriveId));
							driveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveNameDublicate;
							continue;
						}
						else
						{
							string configPath = Path.Combine(driveSettings.DriveName, driveSettings.Path, "ArchiveLogicDrive.xml");
							if (!ArchiveFileHelper.FileExists(configPath))
							{
								LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Не найден файл конфигурации логического диска {0}", configPath));
								// An older drive.conf is converted first, so the second FileExists
								// check picks up the file it may have written.
								InitArchive_UpgradeFrom12to13(configPath, driveSettings, ringId);
							}
							if (!ArchiveFileHelper.FileExists(configPath))
							{
								LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Не найден файл конфигурации логического диска {0} - создаем новый архив на логическом диске.", configPath));
								try
								{
									Thread.Sleep(250);
									foreach (DriveInfo driveInfo in archiveDrivesService.GetDrives())
									{
										// The archive folder is created only on a drive whose Name
										// equals DriveName as an exact string, and only if that
										// drive is ready.
										if (driveInfo.Name == driveSettings.DriveName && !Directory.Exists(Path.Combine(driveSettings.DriveName, driveSettings.Path)))
										{
											LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Создаем архивную папку {0}", Path.Combine(driveSettings.DriveName, driveSettings.Path)));
											if (DriveChecker.IsDriveReady(driveInfo, 60000))
											{
												Directory.CreateDirectory(Path.Combine(driveSettings.DriveName, driveSettings.Path));
											}
										}
									}
									// The new config is written on the first ready drive whose
									// root matches the archive folder's root, and the break keeps
									// it to one write. If no drive matches, no file appears and
									// the entry ends unvalidated.
									IEnumerable<DriveInfo> drives = archiveDrivesService.GetDrives();
									DirectoryInfo archiveDirectory = new DirectoryInfo(Path.Combine(driveSettings.DriveName, driveSettings.Path));
									foreach (DriveInfo drive in drives)
									{
										if (DriveChecker.IsDriveReady(drive, 60000) && drive.RootDirectory.ToString().ToUpper() == archiveDrivesService.GetDriveInfo(archiveDirectory.FullName).RootDirectory.ToString().ToUpper())
										{
											new ArchiveLogicDriveConfig(configPath)
											{
												ArchiveId = archiveConfig.ArchiveId,
												ArchiveLogicDriveId = Guid.NewGuid(),
												IsTemporalArchive = DevBuildDetector.IsTemporalArchive(),
												RingId = ringId,
												ArchiveBaseDirectory = Path.Combine(driveSettings.DriveName, driveSettings.Path),
												IsUseFirebird = true
											}.Serialize();
											LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Удачно создали архив на логическом диске {0}", Path.Combine(driveSettings.DriveName, driveSettings.Path)));
											break;
										}
									}
								}
								catch (Exception ex)
								{
									LoggerFactory.GetLogger("ArchiveActions").LogException(ex, "sddkdkfkdfdf659k");
									LoggerFactory.ReportException(ex, "sddkdkfkdfdf659k");
								}
							}
							if (ArchiveFileHelper.FileExists(configPath))
							{
								LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Файл конфигурации логического диска {0}  найден", configPath));
								ArchiveLogicDriveConfig logicDriveConfig = ArchiveLogicDriveConfig.Deserialize(configPath, configPath);
								// A file that can't be read or has an empty drive id is only
								// logged. configValid stays false and the diagnosis below sets the
								// status.
								if (logicDriveConfig != null && logicDriveConfig.ArchiveLogicDriveId != Guid.Empty)
								{
									// The id stored in the file is already claimed by another
									// entry, so this entry is a duplicate. The continue keeps its
									// status.
									if (foundDriveGuids.Contains(logicDriveConfig.ArchiveLogicDriveId))
									{
										LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format(Strings.GardalorServer.IncorrectConfigArchiveDriveDublicate, driveSettings.DriveName, driveSettings.DriveId));
										driveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveDublicateId;
										continue;
									}
									else if (logicDriveConfig.ArchiveId == archiveConfig.ArchiveId)
									{
										LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Файл конфигурации корректен (ArchiveId = {0})", logicDriveConfig.ArchiveId));
										configValid = true;
										driveSettings.DriveId = logicDriveConfig.ArchiveLogicDriveId;
										if (logicDriveConfig.IsTemporalArchive != DevBuildDetector.IsTemporalArchive())
										{
											logicDriveConfig.IsTemporalArchive = DevBuildDetector.IsTemporalArchive();
											logicDriveConfig.Serialize();
										}
									}
									else if (logicDriveConfig.IsTemporalArchive)
									{
										LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Файл конфигурации корректен (Обнаружен временный архив) (ArchiveId = {0})", logicDriveConfig.ArchiveId));
										configValid = true;
										driveSettings.DriveId = logicDriveConfig.ArchiveLogicDriveId;
										logicDriveConfig.IsTemporalArchive = DevBuildDetector.IsTemporalArchive();
										logicDriveConfig.ArchiveId = archiveConfig.ArchiveId;
										logicDriveConfig.Serialize();
									}
									else if (DevBuildDetector.IsTemporalArchive())
									{
										try
										{
											string filesFolder = Path.Combine(driveSettings.DriveName, driveSettings.Path, ArchivePathDefaults.FilesFolderName);
											if (!Directory.Exists(filesFolder) || DirectoryHelper.GetDirectorySize(filesFolder, true) < 5368709120L)
											{
												LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Файл конфигурации корректен (В Демо версии) (ArchiveId = {0})", logicDriveConfig.ArchiveId));
												configValid = true;
												driveSettings.DriveId = logicDriveConfig.ArchiveLogicDriveId;
												logicDriveConfig.IsTemporalArchive = DevBuildDetector.IsTemporalArchive();
												logicDriveConfig.ArchiveId = archiveConfig.ArchiveId;
												logicDriveConfig.Serialize();
											}
										}
										catch (Exception ex)
										{
											LoggerFactory.ReportException(ex, "siieoeep");
										}
									}
								}
								else
								{
									LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Не смогли прочитать инфу из файла конфигурации {0}", configPath));
								}
							}
						}
					}
					catch (Exception ex)
					{
						// An exception leaves configValid false, so the entry still gets a status
						// from the diagnosis below.
						LoggerFactory.ReportException(ex, "argtfghfdpp");
					}
					if (configValid)
					{
						LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Успешно обработали логический диск {0} (DriveId = {1})", driveSettings.DriveName, driveSettings.DriveId));
						driveSettings.DriveStatus = ArchiveDriveStatus.Correct;
						foundDriveGuids.Add(driveSettings.DriveId);
						foundDriveNames.Add(driveSettings.DriveName);
					}
					else
					{
						// Same diagnosis as in the first pass. For a foreign, non-adopted file,
						// DriveId is still Guid.Empty while the file's id is not, so the
						// comparison below fails and the status becomes ConfigFilesNotMatch.
						bool driveExists = false;
						try
						{
							IEnumerable<DriveInfo> drives = archiveDrivesService.GetDrives();
							DirectoryInfo archiveDirectory = new DirectoryInfo(Path.Combine(driveSettings.DriveName, driveSettings.Path));
							foreach (DriveInfo drive in drives)
							{
								if (DriveChecker.IsDriveReady(drive, 60000) && drive.RootDirectory.ToString().ToUpper() == archiveDrivesService.GetDriveInfo(archiveDirectory.FullName).RootDirectory.ToString().ToUpper())
								{
									driveExists = true;
								}
							}
						}
						catch (Exception ex)
						{
							LoggerFactory.ReportException(ex, "");
						}
						if (!driveExists)
						{
							LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format(Strings.GardalorServer.IncorrectConfigArchiveDriveNotExists, driveSettings.DriveName, driveSettings.DriveId));
							driveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveNotFound;
						}
						else if (foundDriveNames.Contains(driveSettings.DriveName))
						{
							LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format(Strings.GardalorServer.IncorrectConfigArchiveDriveNameDublicate, driveSettings.DriveName, driveSettings.DriveId));
							driveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveNameDublicate;
						}
						else
						{
							string existingConfigPath = Path.Combine(driveSettings.DriveName, driveSettings.Path, "ArchiveLogicDrive.xml");
							if (ArchiveFileHelper.FileExists(existingConfigPath))
							{
								ArchiveLogicDriveConfig existingConfig = ArchiveLogicDriveConfig.Deserialize(existingConfigPath, existingConfigPath);
								if (existingConfig != null)
								{
									if (driveSettings.DriveId == existingConfig.ArchiveLogicDriveId)
									{
										if (existingConfig.ArchiveId == Guid.Empty)
										{
											existingConfig.ArchiveId = archiveConfig.ArchiveId;
											existingConfig.Serialize();
										}
										if (existingConfig.ArchiveId != archiveConfig.ArchiveId)
										{
											LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format(Strings.GardalorServer.IncorrectConfigArchiveDriveConfFilesNotMatch, driveSettings.DriveName, driveSettings.DriveId));
											driveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveConfigFilesNotMatch;
										}
									}
									else
									{
										LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format(Strings.GardalorServer.IncorrectConfigArchiveDriveConfFilesNotMatch, driveSettings.DriveName, driveSettings.DriveId));
										driveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveConfigFilesNotMatch;
									}
								}
								else
								{
									LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format(Strings.GardalorServer.IncorrectConfigArchiveDriveConfFilesBlockedOrCorrupted, driveSettings.DriveName, driveSettings.DriveId));
									driveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveConfigFilesBlockedOrCorrupted;
								}
							}
							else
							{
								LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format(Strings.GardalorServer.IncorrectConfigArchiveDriveConfFilesNotExists, driveSettings.DriveName, driveSettings.DriveId));
								driveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveConfigFilesNotExists;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The per-entry catch keeps the loop going when one entry throws.
				LoggerFactory.ReportException(ex, "arfdjsdsidsisi");
			}
		}
	}

	/// <summary>
	/// Must run after LoadLogicDrivesConfigs, since it acts only on the statuses that method set.
	/// It walks archiveDrivesList, re-reads each Correct entry's file and hands it to the archive.
	/// InitializeNewArchive is called afterwards in every case, even when no drive loaded.
	/// </summary>
	public static void LoadLogicDrivesFromDisks(ArchiveManager2 archive, IDeepnessCalculator archiveDeepnessMaxHoleResolver, List<ArchiveDriveSettings> archiveDrivesList, List<ArchiveDriveSettings> drivesList, List<Guid> foundDriveGuids, List<string> foundDriveNames, Gardalor.Archiving.ArchiveConfig archiveConfig, Guid ringId)
	{
		LoggerFactory.GetLogger("ArchiveActions").LogInfo("Начинаем загрузку архива с логических дисков.");
		List<string> failedDriveNames = new List<string>();
		foreach (ArchiveDriveSettings archiveDriveSettings in archiveDrivesList)
		{
			bool loadFailed = true;
			// Any entry that is not Correct, or still has an empty id, counts as failed without
			// touching the disk.
			if (archiveDriveSettings.DriveStatus == ArchiveDriveStatus.Correct && archiveDriveSettings.DriveId != Guid.Empty)
			{
				string configPath = Path.Combine(archiveDriveSettings.DriveName, archiveDriveSettings.Path, "ArchiveLogicDrive.xml");
				if (ArchiveFileHelper.FileExists(configPath))
				{
					ArchiveLogicDriveConfig archiveLogicDriveConfig = ArchiveLogicDriveConfig.Deserialize(configPath, configPath);
					// The file is checked again because it may have changed since validation. A
					// mismatch is only logged and counts as a failure.
					if (archiveLogicDriveConfig != null && archiveLogicDriveConfig.ArchiveLogicDriveId == archiveDriveSettings.DriveId)
					{
						// Sizes are stored in megabytes and passed in bytes. For example,
						// MinFreeSpace 500 gives 500 * 1024 * 1024 = 524288000. The 1024L literal
						// keeps the product in long arithmetic.
						archive.LoadArchiveInfoFromDrive(archiveLogicDriveConfig, archiveDriveSettings.MinFreeSpace * 1024L * 1024L, archiveDriveSettings.MaxArchiveSize * 1024L * 1024L, false, archiveDriveSettings.EnableDatabaseOnDrive, archiveDriveSettings.DuplicateDrive);
						loadFailed = false;
					}
					else
					{
						LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Возможно, файл конфигурации логическго диска {0}, поврежден или некорректен, загрузка архива по данному лиску производиться не будет.", configPath));
					}
				}
				else
				{
					LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Отсутствует файл конфигурации логическго диска {0}, загрузка архива по данному лиску производиться не будет.", configPath));
				}
			}
			else
			{
				LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Статус диска {0} (DriveId = {1}, Status = {2}) ошибочный, загрузка архива по данному лиску производиться не будет.", archiveDriveSettings.DriveName, archiveDriveSettings.DriveId, archiveDriveSettings.DriveStatus.ToString()));
			}
			if (loadFailed)
			{
				failedDriveNames.Add(archiveDriveSettings.DriveName);
			}
		}
		// All failed drive names go into one DetectedProblemsWithFunctioningHddsEvent rather than
		// one event per drive.
		if (failedDriveNames.Count > 0)
		{
			ServerContext.DistributeCoreEvent(CoreEvent.CreateSystemEvent(new DetectedProblemsWithFunctioningHddsEvent(failedDriveNames), InitiatorProvider.GetInitiator(SystemInitiatorTypes.CoreServer), EventCategories.Error));
		}
		archive.InitializeNewArchive(archiveConfig, archiveDrivesList, archiveDeepnessMaxHoleResolver, 16777216L, false, false);
	}

	/// <summary>
	/// Reads the first 16 bytes of the old archive config as a Guid. If that Guid is not empty, it
	/// becomes archiveConfig.ArchiveId and Firebird is disabled for the old version. The other
	/// methods compare files against archiveConfig.ArchiveId, so the new id affects only
	/// comparisons made after this runs.
	/// </summary>
	public static void UpgradeOldArchiveConfig(Gardalor.Archiving.ArchiveConfig archiveConfig)
	{
		string path = ArchivePathDefaults.GetOldArchiveConfigPath();
		Guid oldArchiveId = Guid.Empty;
		try
		{
			if (ArchiveFileHelper.FileExists(path))
			{
				LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Найден файл старой архивной конфигурации {0} - делаем апдейт", path));
				byte[] buffer = new byte[16];
				using (MemoryStream memoryStream = new MemoryStream(ArchiveFileHelper.ReadBytes(path)))
				{
					// A file shorter than 16 bytes leaves oldArchiveId empty, so ArchiveId is not
					// changed.
					if (memoryStream.Read(buffer, 0, 16) == 16)
					{
						oldArchiveId = new Guid(buffer);
					}
				}
			}
		}
		catch (Exception ex)
		{
			LoggerFactory.ReportException(ex, "");
			// On a read error the method returns before deleting anything, so the old file stays
			// for a later attempt.
			return;
		}
		// The old config file is deleted even when it was shorter than 16 bytes. In that case
		// ArchiveId stays as it was and only the file is gone.
		ArchiveFileHelper.DeleteFile(path);
		if (oldArchiveId != Guid.Empty)
		{
			archiveConfig.ArchiveId = oldArchiveId;
			archiveConfig.FirebirdConfig.DisableForOldVersion = true;
		}
	}

	/// <summary>
	/// Logs the name, format, label and sizes of every ready drive, as a startup diagnostic.
	/// </summary>
	public static void LogDrivesFreeSpace(ArchiveDrivesService archiveDrivesService)
	{
		try
		{
			LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Начинаем вывод информации о доступном месте на логических дисках.", new object[0]));
			IEnumerable<DriveInfo> drives = archiveDrivesService.GetDrives();
			foreach (DriveInfo driveInfo in drives)
			{
				if (DriveChecker.IsDriveReady(driveInfo, 60000))
				{
					// Sizes are converted with integer division, which truncates. For example,
					// 1610612736 bytes / 1024 / 1024 gives 1536 Mb.
					LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Обнаружен диск {0}: RootDirectory={1}, DriveFormat={2}, DriveType={3}, VolumeLabel={4}, TotalSize={5}Mb, TotalFreeSpace={6}Mb, AvailableFreeSpace={7}Mb", new object[]
					{
						driveInfo.Name,
						driveInfo.RootDirectory,
						driveInfo.DriveFormat,
						driveInfo.DriveType.ToString(),
						driveInfo.VolumeLabel,
						driveInfo.TotalSize / 1024L / 1024L,
						driveInfo.TotalFreeSpace / 1024L / 1024L,
						driveInfo.AvailableFreeSpace / 1024L / 1024L
					}));
				}
			}
		}
		catch (Exception ex)
		{
			// The catch is outside the loop, so an exception on one drive ends the listing for all
			// remaining drives.
			LoggerFactory.ReportException(ex, "archive init dffdfdikff");
		}
	}

	/// <summary>
	/// Converts a drive.conf in the entry's archive folder into a new config at logicConfName. The
	/// file's first 16 bytes become the logical drive id, and the ring id and base directory come
	/// from the arguments. No ArchiveId is assigned here.
	/// </summary>
	private static void InitArchive_UpgradeFrom12to13(string logicConfName, ArchiveDriveSettings archiveDriveSettings, Guid ringId)
	{
		string path = Path.Combine(archiveDriveSettings.DriveName, archiveDriveSettings.Path, "drive.conf");
		if (ArchiveFileHelper.FileExists(path))
		{
			LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Найден старый файл конфигурации логического диска {0}", path));
			ArchiveLogicDriveConfig archiveLogicDriveConfig = null;
			try
			{
				using (MemoryStream memoryStream = new MemoryStream(ArchiveFileHelper.ReadBytes(path)))
				{
					byte[] buffer = new byte[16];
					// A drive.conf shorter than 16 bytes leaves the config null. Nothing is
					// written and the old file is kept.
					if (memoryStream.Read(buffer, 0, buffer.Length) == 16)
					{
						archiveLogicDriveConfig = new ArchiveLogicDriveConfig(logicConfName, new Guid(buffer), ringId, Path.Combine(archiveDriveSettings.DriveName, archiveDriveSettings.Path))
						{
							IsUseFirebird = true
						};
					}
				}
			}
			catch (Exception ex)
			{
				// A read failure is reported, and the old file is left in place because no config
				// was built.
				LoggerFactory.ReportException(ex, "");
			}
			if (archiveLogicDriveConfig != null)
			{
				// The old drive.conf is deleted only after the new config is written.
				archiveLogicDriveConfig.Serialize();
				ArchiveFileHelper.DeleteFile(path);
			}
		}
	}
}
