/*
 * Pairs a remote file's description with the bytes returned by CreateReferencedBytesCopy on the
 * given content; Dispose releases those bytes, not the content passed in.
 */
using System;
using Gardalor;

public class DownloadedFile : IDisposable
{
	public RemoteFileInfo Info
	{
		get { return this._info; }
		set { this._info = value; }
	}

	public IReferencedBytes Content
	{
		get { return this._content; }
		set { this._content = value; }
	}

	public DownloadedFile(RemoteFileInfo info, IReferencedBytes content)
	{
		this.Info = info;
		this.Content = content.CreateReferencedBytesCopy();
	}

	public void Dispose()
	{
		this.Content.Dispose();
	}

	private RemoteFileInfo _info;
	private IReferencedBytes _content;
}
