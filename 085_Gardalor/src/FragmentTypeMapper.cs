using System;
using Gardalor.NewArchive;
using RecordMode = ArchiveMediaDescriptionKey; // the stream's record layer (FilesCache's ArchiveDescription): Index 0 record, 1 alarm, 2 pre-alarm

static class FragmentTypeMapper
{
	internal static FragmentTypes ToFragmentType(RecordMode mode)
	{
	    switch (mode.Index)
	    {
	        case 0: return FragmentTypes.Video;
	        case 1: return FragmentTypes.Alarm;
	        case 2: return FragmentTypes.PreAlarm;
	        // Any unknown mode index falls back to Video.
	        default: return FragmentTypes.Video;
	    }
	}
}
