/*
 * Extracts frames lying between a start marker and an end marker in a byte stream. The reader
 * alternates between two states: searching for the start marker, then searching for the end
 * marker. It keeps StartIndex and EndIndex in the shared buffer between loop passes and across
 * buffer compactions. When a marker is not yet found, only a tail as long as that marker is kept
 * for rescanning, so a marker split across two reads is still found. Border decides whether the
 * markers themselves are included in the returned bytes. A failed read returns null.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using MacroscopSDK;
using Gardalor.SystemControl;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;
using MideDor.DevCon.CNB.Basic.Parser;

public class DelimitedFrameReader : RtpFrameBuffer2
{
	protected byte[] StartMarker;
	protected byte[] EndMarker;
	protected IncomingBorder Border;
	
	/// <summary>
	/// Exactly one of SearchingStart and mSearchEndString is true at a time, and each transition
	/// flips them together.
	/// </summary>
	protected bool SearchingStart;
	protected bool mSearchEndString;
	protected int StartIndex;
	protected int EndIndex;
	
	public DelimitedFrameReader(Stream input, byte[] fullStartString, byte[] fullEndString, IncomingBorder incomeBorder)
	: base(input)
	{
		// No search runs until more bytes than the longer marker are buffered.
		PendingLength = Math.Max(fullStartString.Length, fullEndString.Length);
		StartMarker = fullStartString;
		EndMarker = fullEndString;
		Border = incomeBorder;
		SearchingStart = true;
		mSearchEndString = false;
		StartIndex = -1;
		EndIndex = -1;
	}
	
	public override byte[] GetFrameBytes()
	{
		bool lastFrame = false;
		byte[] result = null;
		while(result == null)
		{
			if(BytesAvailable > PendingLength)
			{
				if(SearchingStart)
				{
					StartIndex = ByteSearch.IndexOf2(buffer, StartMarker, ReadPosition, BytesAvailable);
					if(StartIndex == -1)
					{
						// The last StartMarker.Length bytes are kept, because they may hold the
						// first part of a marker that the next read completes.
						ReadPosition = WritePosition - StartMarker.Length;
						BytesAvailable = WritePosition - ReadPosition;
					}
					else
					{
						// A start marker that ends exactly at WritePosition is moved to the buffer
						// start, so that all the space after it is free for the body.
						if(StartIndex + StartMarker.Length == WritePosition)
						{
							Buffer.BlockCopy(buffer, StartIndex, buffer, 0, StartMarker.Length);
							StartIndex = 0;
							WritePosition = StartMarker.Length;
						}
						ReadPosition = StartIndex + StartMarker.Length;
						BytesAvailable = WritePosition - ReadPosition;
						SearchingStart = false;
						mSearchEndString = true;
						continue;
					}
				}
				
				if(mSearchEndString)
				{
					EndIndex = ByteSearch.IndexOf2(buffer, EndMarker, ReadPosition, BytesAvailable);
					if(EndIndex == -1)
					{
						// lastFrame records that the end search is still pending, so a compaction
						// below resumes scanning from the kept tail rather than from just after
						// the start marker.
						ReadPosition = WritePosition - EndMarker.Length;
						BytesAvailable = WritePosition - ReadPosition;
						lastFrame = true;
					}
					else
					{
						// ReadPosition stops at the end marker, not after it, so the next start
						// search scans from the end marker onward.
						ReadPosition = EndIndex;
						BytesAvailable = WritePosition - ReadPosition;
						SearchingStart = true;
						mSearchEndString = false;
						switch(Border)
						{
						case IncomingBorder.NoBorders:
							// With start AB and end CD in "xABhelloCD", StartIndex is 1 and
							// EndIndex is 8. NoBorders gives 8-3=5 bytes, "hello". First gives 7
							// bytes, "ABhello". Last gives 7 bytes, "helloCD". Both gives 9 bytes,
							// "ABhelloCD".
							int length = EndIndex - (StartIndex + StartMarker.Length);
							result = new byte[length];
							Buffer.BlockCopy(buffer, StartIndex + StartMarker.Length, result, 0, length);
							break;
						case IncomingBorder.First:
							length = EndIndex - StartIndex;
							result = new byte[length];
							Buffer.BlockCopy(buffer, StartIndex, result, 0, length);
							break;
						case IncomingBorder.Last:
							length = EndIndex + EndMarker.Length - (StartIndex + StartMarker.Length);
							result = new byte[length];
							Buffer.BlockCopy(buffer, StartIndex + StartMarker.Length, result, 0, length);
							break;
						case IncomingBorder.Both:
							length = EndIndex + EndMarker.Length - StartIndex;
							result = new byte[length];
							Buffer.BlockCopy(buffer, StartIndex, result, 0, length);
							break;
						}
						
						StartIndex = EndIndex = -1;
						
						break;
					}
				}
			}
			
			if(BytesAvailable <= PendingLength)
			{
				// An open frame whose start is not at offset 0 is shifted to the buffer start when
				// space runs short, and the positions are rebased on the new StartIndex of 0.
				if(StartIndex > 0 && BufferSize - WritePosition < ReadChunkSize)
				{
					Buffer.BlockCopy(buffer, StartIndex, buffer, 0, WritePosition - StartIndex);
					WritePosition -= StartIndex;
					StartIndex = 0;
					if(lastFrame) {
						ReadPosition = WritePosition - EndMarker.Length;
					}
					else {
						ReadPosition = StartMarker.Length;
					}
					BytesAvailable = WritePosition - ReadPosition;
					lastFrame = false;
				}
				
				// With no frame open, only the unread tail is kept, at the buffer start.
				if(StartIndex == -1 && BufferSize - WritePosition < ReadChunkSize)
				{
					Buffer.BlockCopy(buffer, ReadPosition, buffer, 0, WritePosition - ReadPosition);
					WritePosition -= ReadPosition;
					ReadPosition = 0;
					BytesAvailable = WritePosition - ReadPosition;
				}
				
				if(ReadChunk(ReadChunkSize) <= 0)
				{
					break;
				}
			}
		}
		
		return result;
	}
}
