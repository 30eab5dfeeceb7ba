/*
 * Builds the list of archive fragments for a time range. It asks the file lister, created once
 * from the connection parameters, for the archive files in that range.
 */
using System;
using System.Net.Sockets;
using Gardalor.IpDevices.Storage.Archive;
using System.Linq;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveFragmentProvider2 : ArchiveFragmentProvider 
{
	#region protected: Fields
	private readonly ArchiveFileLister _fileLister;

	#endregion

	#region public: Constructors

	public ArchiveFragmentProvider2(ConnectionParameters conParams)
		: base(conParams)
	{
		_fileLister = new ArchiveFileLister(conParams);
	}

	#endregion

	#region ArchiveProviderBase
	public override List<ArchiveFragment> GetArchiveFragments(DateTime pBeg, DateTime pEnd)
	{
		var l = _fileLister.GetArchiveFiles(pBeg, pEnd);

		// Each file's start and end time becomes one fragment, kept in the lister's order; an
		// empty file list gives an empty fragment list.
		var l2 = l.Select(@file => new ArchiveFragment(@file.GetStartTime(), @file.GetEndTime())).ToList();

		return l2;
	}
	#endregion
}
