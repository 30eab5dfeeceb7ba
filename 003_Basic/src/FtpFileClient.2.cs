/*
 * Queries an FTP server through FtpWebRequest. ListFiles sends NLST and collects one string per
 * response line, and GetSizeOfFile sends SIZE for one file and reads the answer from
 * ContentLength. Each call builds fresh request parameters from the stored connection settings and
 * switches them to active mode.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using Gardalor.RealTimeFrameProviding;

public class FtpFileClient
{
	private readonly ConnectionParameters _connectionParameters;
	public FtpFileClient(ConnectionParameters conParams)
	{
		_connectionParameters = conParams;
	}

	public List<string> ListFiles()
	{
		List<string> result = new List<string>();
		var conn = new FtpRequestParameters( _connectionParameters, "NLST" );
		// Overrides the passive default in FtpRequestParameters, so the data connection is opened
		// in active mode.
		conn.UsePassive = false;

		using (var response = (FtpWebResponse)FtpWebRequestHelper.CreateRequest( conn ).GetResponse(  ))
		{
			using (var stream = response.GetResponseStream())
			{
				if (stream != null)
				{
					// With true, the reader detects the encoding from a byte-order mark if one is
					// present.
					using (var reader = new StreamReader(stream, true))
					{
						while (!reader.EndOfStream)
						{
							result.Add(reader.ReadLine());
						}
					}
				}
			}
		}
		return result;
	}

	public int GetSizeOfFile(string fileName)
	{
		var conn = new FtpRequestParameters( _connectionParameters, fileName, "SIZE" );
		conn.UsePassive = false;
		using (var response = (FtpWebResponse)FtpWebRequestHelper.CreateRequest( conn ).GetResponse(  ))
		{
			// The SIZE reply arrives in ContentLength as a long and is cast to int here.
			return (int) response.ContentLength;
		}
	}
}
