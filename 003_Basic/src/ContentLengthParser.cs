/*
 * Splits a byte stream into bodies, each preceded by a header block that gives its length.
 * ReadChunk refills the buffer until TryReadHeaders finds a Content-Length or DataLen line and the
 * blank line that ends the headers. It then returns the next mLength bytes as a chunk and moves
 * past them. Content-Type is captured during the same scan and exposed together with the length.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Data;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel;

[System.Obsolete("Следует использовать HttpParser")]
public class ContentLengthParser : AbstractDataReader {
	public override ParserType ParserType { get { return ParserType.MainParser; } }

	public ContentLengthParser(Stream aStream) {
		mRegexMatcher = new Regex(@"\d+", RegexOptions.Compiled);

		BaseStream = aStream;
		// Header parsing is not tried until more than 14 bytes, the length of "Content-Length",
		// are buffered.
		MinDataLength = "Content-Length".Length;
		mGlobalLengthReady = false;
		mLength = -1;
		mContentType = String.Empty;
	}

	protected virtual bool TryReadHeaders() {
		bool lengthAccepted = false;
		int scanPos = localBegin;
		int beginPos = scanPos, lengthAcceptedPos = scanPos + 1;

		while (!lengthAccepted && lengthAcceptedPos < localEnd) {
			// Bytes 13 and 10 are CR and LF; scanPos and lengthAcceptedPos always point at
			// adjacent bytes.
			if (mGlobalDataBuffer[scanPos] == 13 && mGlobalDataBuffer[lengthAcceptedPos] == 10) {
				// Нашли переход строки
				var str = Encoding.ASCII.GetString(mGlobalDataBuffer, beginPos, scanPos - beginPos);
				beginPos = lengthAcceptedPos + 1;
				if (str.StartsWith("content-length", StringComparison.OrdinalIgnoreCase)) {
					Match match = mRegexMatcher.Match(str);
					if (match != Match.Empty) {
						// The first run of digits is taken as the length; ParseLength throws if it
						// is not a valid int or is larger than the buffer.
						mLength = ParseLength(match.Value);
					}
				}
				if (str.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase)) {
					Match match = mRegexMatcher.Match(str);
					if (match != Match.Empty) {
						mLength = ParseLength(match.Value);
					}
				}
				if (str.StartsWith("content-type", StringComparison.OrdinalIgnoreCase)) 
				{
					// Only the text between the first and second colon is kept.
					var strArr = str.Split(new[]{':'});
					if (strArr.Length > 1)
					mContentType = strArr[1].Trim();
				}
				// A blank line ends the headers only after a positive length has been seen, so
				// blank lines before that are skipped. For "Content-Length: 250\r\n\r\n" the
				// length becomes 250 and the body starts right after the second LF.
				if (str == "" && mLength > 0)
					lengthAccepted = true;
			}
			scanPos = lengthAcceptedPos;
			++lengthAcceptedPos;
		}

		if (lengthAccepted) {
			localBegin = lengthAcceptedPos;
			localDataLen = localEnd - localBegin;
		}
		else {
			// localBegin is left unchanged, so the next attempt rescans the same headers once more
			// data has arrived.
			mLength = -1;
		}
		return lengthAccepted;
	}

	public Basic.Data.ByteDataChunk ReadChunk(System.Threading.CancellationToken aToken) {
		mLength = -1;
		mContentType = String.Empty;

		while (!aToken.IsCancellationRequested) {
			// BeginOffset and Length are positions in mGlobalDataBuffer, which later calls shift
			// and refill.
			if (localDataLen >= mLength && mGlobalLengthReady) {
				packet.BeginOffset = localBegin;
				packet.Length = mLength;
				localBegin += mLength;
				localDataLen = localEnd - localBegin;
				mGlobalLengthReady = false;
				return packet;
			}
			if (localDataLen > MinDataLength && !mGlobalLengthReady) {
				mGlobalLengthReady = TryReadHeaders();
			}
			if (!mGlobalLengthReady || localDataLen < mLength) {
				if (globalDataLen - localEnd < KoefReadBufferSize) {
					// Unread bytes move to the buffer start when less than one read block of space
					// remains.
					if (localDataLen != 0 && localBegin != 0) {
						if (localDataLen + localBegin <= mGlobalDataBuffer.Length)
							Buffer.BlockCopy(mGlobalDataBuffer, localBegin, mGlobalDataBuffer, 0, localDataLen);
						else
							throw new Exception("Ошибка: " + localDataLen + " + " + localBegin + " > " + mGlobalDataBuffer.Length);							
					}
					localBegin = 0;
					localEnd = localDataLen;
				}
				ReadNext(KoefReadBufferSize);
			}
		}

		// Cancellation returns an empty chunk.
		return new ByteDataChunk();
	}

	private int ParseLength(string text) {
		int value;
		if (!Int32.TryParse(text, out value) || value > mGlobalDataBuffer.Length)
			throw new ParsingException("Недопустимая длина пакета: " + text);
		return value;
	}

	public int ContentLength {
		get { return mLength; }
	}

	public string ContentType {
		get { return mContentType; }
	}

	private Regex mRegexMatcher;
	private bool mGlobalLengthReady;
	private int mLength;
	private string mContentType;
}
