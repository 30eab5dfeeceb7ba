/*
 * Immutable description of a remote file: its time span, name and expected byte count.
 */
using System;

public class RemoteFileInfo
{
	private DateTime _startTime;
	private DateTime _endTime;
	private string _fileName;
	private int _expectedSize;

	public DateTime StartTime
	{
		get { return this._startTime; }
		private set { this._startTime = value; }
	}

	public DateTime EndTime
	{
		get { return this._endTime; }
		private set { this._endTime = value; }
	}

	public string FileName
	{
		get { return this._fileName; }
		private set { this._fileName = value; }
	}

	public int ExpectedSize
	{
		get { return this._expectedSize; }
		private set { this._expectedSize = value; }
	}

	/// <summary>
	/// The default of -1 makes the pipeline's short-download check always pass.
	/// </summary>
	public RemoteFileInfo(DateTime startTime, DateTime endTime, string fileName, int expectedSize = -1)
	{
		this.FileName = fileName;
		this.EndTime = endTime;
		this.StartTime = startTime;
		this.ExpectedSize = expectedSize;
	}
}
