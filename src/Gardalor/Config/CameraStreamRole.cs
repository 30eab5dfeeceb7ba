namespace Gardalor.Config
{
	/// <summary>
	/// What a camera's stream is used for: live view, the archive, recognition, export to the cloud archive.
	/// </summary>
	public enum CameraStreamRole
	{
		Live,
		Archive,
		Recognition,
		ExportToCloudArchive
	}
}
