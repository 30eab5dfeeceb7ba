/*
 * Opens an archive writer from a link updater, and also hands back native handles and a recovery
 * object through out parameters.
 */
using System;
using System.Collections.Generic;

internal interface IDriveArchiveOpener
{
    IArchiveWriter OpenArchive(IFileLinkUpdater updater, out List<IntPtr> handles, out IndexlessFileRecovery recovery);
}
