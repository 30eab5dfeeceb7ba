/*
 * Splits a byte stream into bodies that each follow a block of CRLF-terminated header lines, using
 * the buffer fields of StreamParserBase. ReadFrame keeps a header-found flag across calls. Without
 * a parsed header it calls TryParseHeaders, which reads the body length from a Content-Length or
 * DataLen line and the type from Content-Type, and moves frameStart to the first body byte once an
 * empty line is reached. When the whole body is buffered, ReadFrame copies it out and clears the
 * flag. Otherwise it compacts the buffer and reads more, returning null when the stream yields no
 * bytes.
 */
using System;
using System.Text.RegularExpressions;

    public class HeaderFramedStreamParser : StreamParserBase
	{
        #region поля

        //признак нашли ли контент и его размер
        private bool isHeaderFound = false;

        //тип контента
        private string contentType = string.Empty;

        //размер контента
        private int contentLength = -1;

        #endregion

        #region Инициализация

        public HeaderFramedStreamParser( System.IO.Stream stream ) : base( stream )
		{
			// A header parse is attempted only when more than 14 bytes, the length of the
			// Content-Length name, are buffered.
			remainingThreshold = "Content-Length".Length;
		}

        #endregion

        #region Частные чтения

        /// <summary>
        /// ищет в найденной заголовочной строке строки определенные предопр. строки MJPEG 
        /// </summary>
        /// <returns></returns>
        private bool TryParseHeaders()
        {
            bool isCounterpartsFound = false;

            // forwardIndex trails i by one byte, so each step tests the byte pair (forwardIndex,
            // i) for CR followed by LF. backwardIndex marks where the current line begins.
            int forwardIndex = frameStart; //нынешняя позиция
            int backwardIndex = forwardIndex; //начало строки, со смещением для нескольких ретюернов и ньюлайнов

            //я так понимаю оудет несколько хедеров, какие-то из них обрабатываеются
            for ( int i = forwardIndex + 1; !isCounterpartsFound && i < bufferEnd; ++i )
            {
                if ( buffer[forwardIndex] == '\r' && buffer[i] == '\n' )
                {
                    // The line text stops before the CR, and the next line starts just after the
                    // LF.
                    string chunk = System.Text.Encoding.ASCII.GetString( buffer, backwardIndex, forwardIndex - backwardIndex );
                    backwardIndex = i + 1;

                    chunk.ToLower();
                    if ( chunk.StartsWith( @"content-length", StringComparison.OrdinalIgnoreCase ) )
                    {
                        // The first run of digits on the line becomes the length. For example,
                        // "Content-Length: 5120" gives 5120, and digits that don't fit an int give
                        // -1 through ParseLength.
                        Match m = Regex.Match( chunk, @"\d+" );
                        if ( m != Match.Empty )
                        {
                            contentLength = ParseLength( m.Value );
                        }
                    }
                    if ( chunk.StartsWith( @"DataLen", StringComparison.OrdinalIgnoreCase ) )
                    {
                        Match m = Regex.Match( chunk, @"\d+" );
                        if ( m != Match.Empty )
                        {
                            contentLength = ParseLength( m.Value );
                        }
                    }
                    if ( chunk.StartsWith( @"content-type", StringComparison.OrdinalIgnoreCase ) )
                    {
                        // Only the text between the first and second colon is kept, so a value
                        // that contains a colon is cut short.
                        string[] values = chunk.Split( new char[]{ ':' } );
                        if ( values.Length > 1 )
                        {
                            contentType = values[1].Trim();
                        }
                    }

                    // The header ends at the first empty line, but only if a positive length was
                    // seen before it. An empty line without a length does not stop the scan.
                    isCounterpartsFound = chunk == @"" && contentLength > 0;
                }

                forwardIndex = i;
            }
            // For example, with "Content-Length: 5\r\n\r\nHELLO" at frameStart, the empty line
            // after the length completes the header and frameStart moves to the H. A failed scan
            // leaves frameStart where it was, so the next attempt rescans the same bytes.
            if ( isCounterpartsFound )
            {
                frameStart = backwardIndex;
                availableBytes = bufferEnd - frameStart;
            }
            else
            {
                contentLength = -1;
            }

            return isCounterpartsFound;
        }

        /// <summary>
        /// Any value that doesn't parse as an int, or that is negative, becomes -1, which
        /// TryParseHeaders treats as no length.
        /// </summary>
        private static int ParseLength( string value )
        {
            int length;
            if ( !int.TryParse( value, out length ) || length < 0 )
            {
                return -1;
            }
            return length;
        }

        #endregion

        #region Реализация абстрактных методов

        /// <summary>
        /// двинуть курсор чтения, добивается либо нашлего, и тогда возвращает контент, либо нет и возвращает null.
        /// </summary>
        /// <returns></returns>
        public override byte[] ReadFrame()
        {
            byte[] result = null;

            // Length and type are cleared on every call with no parsed header pending, so
            // ExpectedLength and ContentType are only meaningful once a header has been parsed.
            if ( !isHeaderFound )
            {
                contentLength = -1;
                contentType = string.Empty;
            }

            while ( result == null )
            {
                // The body is returned only after a header has been parsed and at least
                // contentLength bytes follow frameStart. The copy then advances frameStart past
                // the body, so the next call starts at the following header.
                if ( availableBytes >= contentLength && isHeaderFound )
                {
                    result = new byte[contentLength];
                    System.Buffer.BlockCopy( buffer, frameStart, result, 0, contentLength );
                    frameStart += contentLength;
                    availableBytes = bufferEnd - frameStart;
                    isHeaderFound = false;
                    return result;
                }

                if ( availableBytes > remainingThreshold && !isHeaderFound )
                {
                    isHeaderFound = TryParseHeaders();
                }

                if ( !isHeaderFound || availableBytes < contentLength )
                {
                    // When less than readChunkSize bytes are free at the end of the buffer, the
                    // unread bytes are moved to the front. This throws if the unread range would
                    // run past the buffer.
                    if ( bufferCapacity - bufferEnd < readChunkSize )
                    {
                        if ( availableBytes != 0 && frameStart != 0 )
                        {
                            if ( availableBytes + frameStart <= buffer.Length )
                            {
                                System.Buffer.BlockCopy( buffer, frameStart, buffer, 0, availableBytes );
                            }
                            else
                            {
                                throw new Exception( @"Ошибка: " + availableBytes.ToString() +
                                    @" + " + frameStart.ToString() + @" > " + buffer.Length.ToString() );
                            }
                        }
                        frameStart = 0;
                        bufferEnd = availableBytes;
                    }

                    // A read of zero bytes returns null but keeps isHeaderFound and the parsed
                    // length, so a later call resumes waiting for the same body.
                    if ( ReadFromStream( readChunkSize ) == 0 )
                    {
                        return null;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// размер контента из заголовка
        /// </summary>
        public int ExpectedLength
        {
            get
            {
                return contentLength;
            }
        }

        /// <summary>
        /// тип контента(джпег или чего ещё)
        /// </summary>
        public string ContentType
        {
            get 
            { 
                return contentType; 
            }
        }


        #endregion
    }
