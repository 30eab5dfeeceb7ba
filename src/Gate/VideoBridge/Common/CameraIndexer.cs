/*
 * Keeps an integer index for each camera id across configuration changes. Ids that are no longer
 * among the configuration's channels are dropped, and new ids are appended after the current
 * highest index. The input dictionary is copied, so the caller's map is left unchanged. Existing
 * cameras keep their numbers, and gaps left by removals are not refilled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Config;

namespace Gate.VideoBridge.Common
{
	public static class CameraIndexer
    {
		public static Dictionary<Guid, int> UpdateIndexes(Dictionary<Guid, int> oldCameraIndexes, 
            CommonConfig config)
		{
			Dictionary<Guid, int> newCameraIndexes = 
				new Dictionary<Guid, int>(oldCameraIndexes);

			List<SecChannel> cameras = config.ChannelsConfig.SecChannels.ToList();
			List<Guid> cameraIds = cameras.Select(channel => channel.Id).ToList();

			// Deletion runs first so the maximum used by AddNewCameras ignores removed cameras:
			// old {A:0, B:1, C:2} with config [A, B, D] drops C, then gives D index 2 rather than
			// 3.
			DeleteRemovedCameras(newCameraIndexes, cameraIds);
			AddNewCameras(newCameraIndexes, cameraIds);

			return newCameraIndexes;
		}

		private static void AddNewCameras(
			Dictionary<Guid, int> currentCameraIndexes, IEnumerable<Guid> configCameraIds)
		{
		    Dictionary<Guid, int>.KeyCollection currentCameraIds = currentCameraIndexes.Keys;
			IEnumerable<Guid> cameraIdsToAdd = configCameraIds.Except(currentCameraIds);

			// Starts at -1 so the first camera added to an empty map gets index 0. Except yields
			// distinct ids, so a repeated id is added only once.
			int maxIndex = -1;
			if (currentCameraIndexes.Any())
			{
				maxIndex = currentCameraIndexes.Values.Max();
			}


			foreach (Guid cameraId in cameraIdsToAdd)
			{
				currentCameraIndexes.Add(cameraId, ++maxIndex);
			}
		}

		private static void DeleteRemovedCameras(
			Dictionary<Guid, int> currentCameraIndexes, IEnumerable<Guid> configCameraIds)
		{
		    Dictionary<Guid, int>.KeyCollection currentCameraIds = currentCameraIndexes.Keys;
            // Materialized with ToList because Except reads the key collection lazily, and
            // removing entries while it is being enumerated would throw.
            List<Guid> cameraIdsToDelete = currentCameraIds.Except(configCameraIds).ToList();
			foreach (Guid cameraId in cameraIdsToDelete)
			{
				currentCameraIndexes.Remove(cameraId);
			}
		}
    }
}
