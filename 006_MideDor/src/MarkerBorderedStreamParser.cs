/*
 * Cuts frames out of a byte stream as the bytes between a start marker and an end marker, keeping
 * or dropping the markers according to the IncomingBorder setting. ReadFrame is a two-state search
 * over the StreamParserBase buffer: it finds the start marker, then the end marker after it, and
 * copies the range between them. When too few bytes are buffered it compacts the buffer, keeping a
 * partly found frame, and reads more. It returns null once the stream yields no bytes.
 */
using System;
using System.Linq;
using MideDor.DevCon.Micronet.Basic.Parser;
using System.IO;

    public class MarkerBorderedStreamParser : StreamParserBase
	{
		#region Поля

		protected byte[] leadingMarker;
		protected byte[] trailingMarker;
		protected IncomingBorder border;
        protected bool lookingForStart;
		protected bool lookingForEnd;
		protected int startIndex;
		protected int endIndex;

		#endregion

        #region Реализация абстрактных методов

        public MarkerBorderedStreamParser( Stream stream, byte[] startBorder, byte[] endBorder, IncomingBorder border ) : base( stream )
		{
			// The longer of the two marker lengths sets the minimum number of buffered bytes
			// needed before a search.
			remainingThreshold = Math.Max( startBorder.Length, endBorder.Length );

			leadingMarker = startBorder;
			trailingMarker = endBorder;

			this.border = border;

			lookingForStart = true;
			lookingForEnd = false;
			startIndex = -1;
			endIndex = -1;
		}

        /// <summary>
        /// ищет в буфере фрагмент между начальным и конечным маркерами и возвращает его с учётом настройки границ;
        /// при окончании потока возвращает null.
        /// </summary>
        /// <returns></returns>
        public override byte[] ReadFrame()
		{
			byte[] result = null;
			bool endMarkerMissing = false;

			while ( result == null )
			{
				if ( availableBytes > remainingThreshold )
				{
					if ( lookingForStart )
					{
						startIndex = ByteSearch.IndexOf2( buffer, leadingMarker, frameStart, availableBytes );
						if ( startIndex == -1 )
						{
							// Only the last marker-length bytes are kept when no start is found,
							// so a marker split across two reads can still be matched. That leaves
							// too few bytes for a search, so the next pass reads more data.
							frameStart = bufferEnd - leadingMarker.Length;
							availableBytes = bufferEnd - frameStart;

							continue;
						}

						// A start marker that ends exactly at bufferEnd is moved to the front, and
						// everything before it is discarded.
						if ( startIndex + leadingMarker.Length == bufferEnd )
						{
							Buffer.BlockCopy( buffer, startIndex, buffer, 0, leadingMarker.Length );
							startIndex = 0;

							bufferEnd = leadingMarker.Length;
						}

						frameStart = startIndex + leadingMarker.Length;
						availableBytes = bufferEnd - frameStart;

						lookingForStart = false;
						lookingForEnd = true;

						continue;
					}
					if ( lookingForEnd )
					{
						endIndex = ByteSearch.IndexOf2( buffer, trailingMarker, frameStart, availableBytes );
						if ( endIndex == -1 )
						{
							frameStart = bufferEnd - trailingMarker.Length;
							availableBytes = bufferEnd - frameStart;
							endMarkerMissing = true;

							continue;
						}

						// The next search starts at the end marker, so when the two markers are
						// equal, one frame's end marker is the next frame's start.
						frameStart = endIndex;
						availableBytes = bufferEnd - frameStart;

						lookingForStart = true;
						lookingForEnd = false;

						Int32 length;
						// Example with 3-byte markers, a start at 10 and an end at 50. NoBorders
						// copies 37 bytes from 13. First copies 40 bytes from 10. Last copies 40
						// bytes from 13. Both copies 43 bytes from 10.
						switch ( border )
						{
							case IncomingBorder.NoBorders:
                                length = endIndex - (startIndex + leadingMarker.Length);
								result = new byte[length];
								Buffer.BlockCopy( buffer, startIndex + leadingMarker.Length, result, 0, length );
								break;
							case IncomingBorder.First:
								length = endIndex - startIndex;
								result = new byte[length];
								Buffer.BlockCopy( buffer, startIndex, result, 0, length );
								break;
							case IncomingBorder.Last:
                                length = endIndex + trailingMarker.Length - (startIndex + leadingMarker.Length);
								result = new byte[length];
								Buffer.BlockCopy( buffer, startIndex + leadingMarker.Length, result, 0, length );
								break;
							case IncomingBorder.Both:
								length = endIndex + trailingMarker.Length - startIndex;
								result = new byte[length];
								Buffer.BlockCopy( buffer, startIndex, result, 0, length );
								break;
						}

						startIndex = endIndex = -1;
						break;
					}
				}

				if ( availableBytes <= remainingThreshold )
				{
					// When a start has been found and the free tail is smaller than readChunkSize,
					// the partial frame is moved to the front. The end search then resumes near
					// the new end if it has already failed, or otherwise just after the start
					// marker.
					if ( startIndex > 0 && bufferCapacity - bufferEnd < readChunkSize )
					{
						Buffer.BlockCopy( buffer, startIndex, buffer, 0, bufferEnd - startIndex );
						bufferEnd -= startIndex;

						startIndex = 0;
						if ( endMarkerMissing )
						{
							frameStart = bufferEnd - trailingMarker.Length;
						}
						else
						{
							frameStart = leadingMarker.Length;
						}
						availableBytes = bufferEnd - frameStart;
						endMarkerMissing = false;
					}

					// While still looking for a start, only the unsearched tail from frameStart is
					// moved to the front.
					if ( startIndex == -1 && bufferCapacity - bufferEnd < readChunkSize )
					{
						Buffer.BlockCopy( buffer, frameStart, buffer, 0, bufferEnd - frameStart );
						bufferEnd -= frameStart;

						frameStart = 0;
						availableBytes = bufferEnd - frameStart;
					}

					// A read that returns zero or less leaves the loop with a null result.
					if ( ReadFromStream( readChunkSize ) <= 0 )
					{
                        break;
					}
				}
			}

			return result;
		}

        #endregion
    }
