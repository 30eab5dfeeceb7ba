/*
 * Merges an attached system into the current storage. It reads the attached system's full config,
 * sends it to the current storage, copies the plan images and the videowall config, and then
 * resets the attached system's attachments. A failed plan or videowall transfer is logged and the
 * merge goes on; a failure while reading the config, sending it or resetting stops the merge.
 */
using Gardalor.Config;
using Gardalor.ConfigProviding;

internal partial class ConfigMerger
{
	public static void MergeSystems( IConfigStorageReceiver currentAccessor, IConfigStorageReceiver attachedSystemAccessor )
	{
		var configForMerge = attachedSystemAccessor.ReceiveConfig();
		if ( configForMerge == null )
			throw new ConfigStorageException( "Подан нулевой объект attachedConfigReader" );

		// The plan list is taken from the same config object that is sent below, so the images
		// copied match the plans the storage receives.
		var plans = configForMerge.Plans;

		currentAccessor.SendAttachSystemToStorage( configForMerge );

		if ( plans != null )
		{
			foreach ( var plan in plans )
			{
				// A plan with no image ID or no plan ID has no file to copy and is skipped.
				if ( plan.ImageId == System.Guid.Empty || plan.Id == System.Guid.Empty )
					continue;

				try
				{
					var image = attachedSystemAccessor.ReceiveServerFile( plan.ImageId );
					if (image != null)
						currentAccessor.SaveServerFile( image, plan.ImageId );
				}
				catch ( ConfigStorageException e )
				{
					LoggerHub.LogExceptionWithMessage( e, "Не удалось перенести план: " + plan.ImageId + " при мерже двух систем" );
				}
			}
		}

		// Видеостену - перенесем
        try
        {
            var videowallConfig = attachedSystemAccessor.ReceiveVideowallConfig();
            currentAccessor.SaveVideowallConfig( videowallConfig );
        }
        catch ( ConfigStorageException e )
        {
            LoggerHub.LogExceptionWithMessage( e, "MergeSystems. Не удалось перенести видеостену при мерже двух систем." );
        }

		attachedSystemAccessor.ResetAttachments();
	}
}
