/*
 * Reads a device's list of archive fragments for a time range, one page at a time.
 * GetArchiveFragments holds a lock keyed on the device address and a single control client for the
 * whole read. It requests a page at the current position and passes it to ParseFragments, which
 * splits the page into fixed records and decodes each one through ParseFragmentRecord. The
 * position then moves to the end of the last collected fragment.
 */
using Gardalor.IpDevices.Storage.Archive;
using Basic.Utils.Threading;
using MideDor.DevCon.GarvoLix.Models.GarvoLix_R04_08_LB.Archive;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MideDor
{
    internal class ArchiveFragmentReader
    {
        /// <summary>
        /// The address in these settings also keys the lock taken in GetArchiveFragments.
        /// </summary>
        private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParams;
        /// <summary>
        /// A page is a 32-byte header followed by 16 records of 24 bytes each, so it must hold at
        /// least 32 + 16 * 24 = 416 bytes.
        /// </summary>
        private const int HeaderSize = 32;
        private const int RecordSize = 24;
        private const int RecordsPerPage = 16;

        public ArchiveFragmentReader( Gardalor.RealTimeFrameProviding.ConnectionParameters conParams )
        {
            _conParams = conParams;
        }

        public virtual List<ArchiveFragment> GetArchiveFragments( DateTime from, DateTime to )
        {
            // The using blocks unwind in reverse order, so the client is disposed before the
            // address lock is released.
            using ( new HashLock<string>( _conParams.Address ) )
            using ( ArchiveControlClient client = CreateControlClient( _conParams ) )
            {
                var fragments = new List<ArchiveFragment>();

                // Every time comparison in this class converts both sides to local time first.
                var position = from.ToLocalTime();

                bool finished = false;

                // Stops when the device reports the end, a record passes the range end, the
                // position reaches the range end, or a page does not move the position forward.
                while ( !finished && position < to.ToLocalTime() )
                {
                    var previousPosition = position;
                    var page = client.ReadFragmentPage( position, out finished );

                    // finished is passed by reference, so a record that ends past to can stop the
                    // loop even when the device has not reported the end.
                    var pageFragments = ParseFragments( page, from, to, ref finished );
                    fragments.AddRange( pageFragments );

                    if ( fragments.Count != 0 )
                    {
                        // Resumes from the end of the last collected fragment; if nothing has been
                        // collected yet, the position stays put.
                        position = fragments.Last().EndTime.ToLocalTime();
                    }

                    // This stops an endless loop when a page yields nothing new. If the last
                    // fragment still ends at the previous position, the same page would otherwise
                    // be requested again.
                    if ( position <= previousPosition )
                    {
                        finished = true;
                    }
                }

                return fragments;
            }
        }

        protected virtual ArchiveControlClient CreateControlClient( Gardalor.RealTimeFrameProviding.ConnectionParameters conParams )
        {
            return ArchiveControlClient.Create( conParams );
        }

        /// <summary>
        /// A first byte of zero marks the end of the used records on a page. Subclasses can
        /// override this test.
        /// </summary>
        protected virtual bool IsRecordValid( byte[] record )
        {
            return record[0] != 0;
        }

        private List<ArchiveFragment> ParseFragments(
            byte[] page,
            DateTime from,
            DateTime to,
            ref bool finished )
        {
            var fragments = new List<ArchiveFragment>();
            var record = new byte[RecordSize];

            for ( int index = 0; index < RecordsPerPage; index++ )
            {
                int offset = HeaderSize + index * RecordSize;
                Buffer.BlockCopy( page, offset, record, 0, RecordSize );

                // Any records after the first invalid one are ignored.
                if ( !IsRecordValid( record ) )
                {
                    break;
                }

                var fragment = ParseFragmentRecord( record );

                // Once finished is true, a later record never resets it, whether the device or an
                // earlier record set it.
                if ( !finished )
                {
                    finished = fragment.EndTime.ToLocalTime() > to.ToLocalTime();
                }

                // A fragment is kept if it overlaps the range at all. With from 10:00 and to
                // 12:00, a fragment from 09:30 to 10:15 is kept, but one from 08:00 to 10:00 is
                // not.
                if ( from.ToLocalTime() < fragment.EndTime.ToLocalTime() &&
                     fragment.StartTime.ToLocalTime() < to.ToLocalTime() )
                {
                    fragments.Add( fragment );
                }
            }

            return fragments;
        }

        private ArchiveFragmentInfo ParseFragmentRecord( byte[] record )
        {
            // The start and end are packed timestamps at byte offsets 4 and 8. The size is eight
            // bytes read from offset 16, which fills the last bytes of the 24-byte record.
            var startTime = PackedDateTimeConverter.DeserializeDateTime( record, 4 ).ToUniversalTime();
            var endTime = PackedDateTimeConverter.DeserializeDateTime( record, 8 ).ToUniversalTime();
            var size = BitConverter.ToInt64( record, RecordsPerPage );

            var fragment = new ArchiveFragmentInfo( startTime, endTime, size );
            return fragment;
        }
    }
}
