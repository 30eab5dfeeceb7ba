/*
 * Wraps the native tracking calls into a per-frame flow. InitializeTracking must succeed first,
 * CreateChannel fills the handle, SetParams pushes the channel parameters, and ProcessImage runs
 * one frame and then reads every tracked group into a RecogResult. Failures in initialization,
 * channel creation or parameter setting become exceptions, while the frame and readback calls
 * report no status. The same handle is passed by ref throughout, so the native side can update it.
 */
using System;

using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

public static class ChannelNative
{
	public static void InitializeTracking()
	{
		try
		{
			// On a failure code, the error is reported to the native side first, and then an
			// exception carrying the code is thrown.
			ChannelErrors init = NativeMethods.InitLibrary();
			if (init != ChannelErrors.TrkNoError)
			{
				NativeMethods.ReportChannelError((int)init);
				throw new ApplicationException("Ошибка инициализации трекинга " + init.ToString());
			}
		}
		catch (EntryPointNotFoundException)
		{
			throw;
		}
		catch (Exception)
		{
			throw;
		}
	}

	public static void CreateChannel(ref IntPtr handle, int width, int height, bool internalImage, bool debugIface)
	{
		// The handle is reset before creation, and the options always request channel number 0.
		NativeMethods.ResetChannel(ref handle);
		ChannelOptions options = new ChannelOptions
		{
			channelNumber = 0,
			height = height,
			width = width,
			internalImage = (internalImage ? 1 : 0),
			debugIface = (debugIface ? 1 : 0)
		};
		ChannelErrors err = NativeMethods.CreateChannelNative(ref handle, ref options);
		if (err != ChannelErrors.TrkNoError)
		{
			throw new Exception("Не удалось инициализировать канал. Код ошибки " + err);
		}
	}

	/// <summary>
	/// Reads results in a fixed order: the group count, then for each group its description, its
	/// blobs, optionally its raw blobs, and finally its contour points. When the all-tracks file
	/// exists, regular blobs are read but not stored, and each raw blob goes into both the object
	/// list and the raw list.
	/// </summary>
	private static void GetResult(ref IntPtr handle, long time, bool needAllTracksOnClose, RecogResult res, bool needAllTracksRt)
	{
		GroupsCount cnt = new GroupsCount
		{
			needCheckCallbackParams = (needAllTracksOnClose ? 1 : 0)
		};
		NativeMethods.GetGroupsCount(ref handle, ref cnt);
		res.intensityMode = cnt.intensityMode;
		res.needCheckParams = cnt.needCheckCallbackParams;
		res.firstTime = cnt.firstTime;
		for (int i = 0; i < cnt.groupsCount; i++)
		{
			GroupDescription dsc = default(GroupDescription);
			NativeMethods.GetGroupDescription(ref handle, ref dsc, cnt.groupsCount);
			Blob b = default(Blob);
			GroupDescriptionEx group = new GroupDescriptionEx(dsc, time);
			if (NativeTracker.AllTracksFileExists)
			{
				for (int j = 0; j < dsc.blobCount; j++)
				{
					NativeMethods.GetBlob(ref handle, ref b, dsc.id, j);
				}
				for (int k = 0; k < dsc.fullRawBlobsCount; k++)
				{
					NativeMethods.GetRawBlob(ref handle, ref b, dsc.id, k);
					BlobEx obj = new BlobEx(ref b);
					group.AddObject(obj);
					group.AddRawObject(obj);
				}
			}
			else
			{
				for (int l = 0; l < dsc.blobCount; l++)
				{
					NativeMethods.GetBlob(ref handle, ref b, dsc.id, l);
					BlobEx obj2 = new BlobEx(ref b);
					group.AddObject(obj2);
				}
				// Raw blobs are kept only in real-time mode or when the group raises the
				// deny-export flag.
				if (needAllTracksRt || group.IsFlagRaised(TrackFlagsBitIndex.TrkFlgDenyTrackExport))
				{
					for (int m = 0; m < dsc.fullRawBlobsCount; m++)
					{
						NativeMethods.GetRawBlob(ref handle, ref b, dsc.id, m);
						BlobEx obj3 = new BlobEx(ref b);
						group.AddRawObject(obj3);
					}
				}
			}
			group.Contour.Clear();
			// Each contour point adds two ints, x then y, so a contour of 3 points leaves 6 values
			// in Contour.
			for (int n = 0; n < dsc.contourLenght; n++)
			{
				int px, py;
				NativeMethods.GetContourPoint(ref handle, out px, out py);
				group.Contour.Add(px);
				group.Contour.Add(py);
			}
			res.AddGroup(group);
		}
	}

	public static void SetParams(ref IntPtr handle, LibChannelParamWrapper param)
	{
		LibChannelParam prm = param.param;
		// flags is always sent as 2, whatever the wrapper holds.
		prm.flags = 2;
		ChannelErrors err = NativeMethods.SetChannelParams(ref handle, ref prm);
		if (err != 0)
		{
			_Gk7alkkI8r1T44y0RKj7TKyq8re._pmHcRNFsVqDw7a93IlbfzYvhkkD("Функция SetParams возвратила код ошибки " + err.ToString());
			throw new Exception("Не удалось установить параметры канала");
		}
	}

	public static void ProcessImage(ref IntPtr handle, ref DetectionInfo info, long time, RecogResult res, bool needAllTracksonClose, bool needAllTracksRealTime)
	{
		NativeMethods.ProcessFrame(ref handle, ref info);
		GetResult(ref handle, time, needAllTracksonClose, res, needAllTracksRealTime);
	}

	public static void GetAllTracksOnClose(ref IntPtr handle, long time, RecogResult res)
	{
		// Both flags are passed as true, so raw blobs are read for every group.
		GetResult(ref handle, time, true, res, true);
	}
}
