/*
 * Pairs each kind of track search with a Firebird stored procedure. Create picks the indexed or
 * plain variant, and DeployProcedure runs that variant's create-or-alter script on a supplied
 * command. ProcedureName and EventTypeId then tie the deployed procedure to the event type it
 * serves. Both procedures scan one source's track elements within a time window and size and
 * position bounds, keep those whose movement segment crosses a query line, optionally filter by
 * crossing side, and stop at a requested count. The indexed variant also returns a motion-object
 * DATA blob, matching GetIndexFromEvent, which reads index data from extended events.
 */
using System;
using FirebirdSql.Data.FirebirdClient;

using Gardalor.Analysis.TrackerNS;

using Gardalor.Common;
using Gardalor.NewArchive;

/// <summary>
/// Provides per request type:
/// stored procedure name, script, query template and event type
/// </summary>
public abstract class TrackSearchCommandBase
{
    /// <summary>
    /// gets SQL query template for stored procedure
    /// </summary>
    protected abstract string QueryFormat { get; }

    /// <summary>
    /// gets stored procedure name
    /// </summary>
    public abstract string ProcedureName { get; }

    /// <summary>
    /// Read by DeployProcedure. Each script uses create or alter, so running it against a database
    /// that already has the procedure replaces the procedure's body instead of failing.
    /// </summary>
    protected abstract string ProcedureScript { get; }

    /// <summary>
    /// gets the event GUID
    /// </summary>
    public abstract Guid EventTypeId { get; }

    /// <summary>
    /// gets the needed class
    /// </summary>
    /// <param name="withIndexData">
    /// true if we need class supports index data,
    /// false if we do not
    /// </param>
    /// <returns>needed class</returns>
    public static TrackSearchCommandBase Create(bool withIndexData)
    {
        // The flag alone decides the variant; neither class holds state, so each call just returns
        // a fresh instance.
        if (withIndexData)
        {
            // Serves FINDTRACKSWITHINDEXDATA, whose rows also carry the joined motion-object DATA
            // blob.
            return new IndexedTrackSearchCommand();
        }
        else
        {
            // Serves FINDTRACKS, which reads track elements alone.
            return new PlainTrackSearchCommand();
        }
    }

    /// <summary>
    /// creates and executes FbCommand with 'create or alter procedure' script
    /// </summary>
    /// <param name="command">Firebird command</param>
    /// <param name="sourceId">source uid</param>
    /// <param name="options">command options</param>
    public void DeployProcedure(FbCommand command, Guid sourceId, CommandOptions options)
    {
        // The command must already have a usable connection. Only the script text is set here;
        // sourceId and options do not change what is executed.
        command.CommandText = ProcedureScript;
        // Runs the DDL; a Firebird error such as a failed compile surfaces as an exception from
        // this call.
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// gets index data from track event
    /// </summary>
    /// <param name="trackElementEvent">track event</param>
    /// <returns>null</returns>
    public virtual byte[] GetIndexFromEvent(TrackElementEvent trackElementEvent)
    {
        // Plain events carry no index data, so the base returns null; only the indexed variant
        // overrides this.
        return null;
    }
}

/// <summary>
/// extension of TrackSearchCommandBase that support index data
/// </summary>
internal class IndexedTrackSearchCommand : TrackSearchCommandBase
{
    /// <summary>
    /// stored procedure Firebird script
    /// </summary>
    private const string IndexedProcedureScript = @"
CREATE OR ALTER PROCEDURE FINDTRACKSWITHINDEXDATA (
    X1 Integer,
    Y1 Integer,
    X2 Integer,
    Y2 Integer,
    DIRECTION Integer,
    T0 Bigint,
    TK Bigint,
    SOURCEID Char(16) CHARACTER SET OCTETS,
    ELEMCOUNT Integer,
    X_MIN Integer,
    X_MAX Integer,
    Y_MIN Integer,
    Y_MAX Integer,
    W_MIN Integer,
    W_MAX Integer,
    H_MIN Integer,
    H_MAX Integer )
RETURNS (
    TIMESTMPRES Bigint,
    SRCIDRES Char(16) CHARACTER SET OCTETS,
    COMMENTRES Blob sub_type 1,
    ALARMRES Integer,
    TRACKIDRES Char(16) CHARACTER SET OCTETS,
    TIMERES Bigint,
    XRES Integer,
    YRES Integer,
    WRES Integer,
    HRES Integer,
    XNEXTRES Integer,
    YNEXTRES Integer,
    WNEXTRES Integer,
    HNEXTRES Integer,
    DATA Blob sub_type 0,
    FILEPOSRES Bigint,
    FILEIDRES Char(16) CHARACTER SET OCTETS )
AS
declare variable rq_minx int;
declare variable rq_maxx int;
declare variable rq_miny int;
declare variable rq_maxy int;

declare variable minx int;
declare variable maxx int;
declare variable miny int;
declare variable maxy int;

declare variable trackIDres_t CHAR(16) CHARACTER SET OCTETS;
declare variable firsttime_t bigint;
declare variable x_t int;
declare variable y_t int;
declare variable w_t int;
declare variable h_t int;
declare variable xnext_t int;
declare variable ynext_t int;
declare variable wnext_t int;
declare variable hnext_t int;

declare variable timestmp_t bigint;
declare variable srcId_t CHAR(16) CHARACTER SET OCTETS;
declare variable comment_t BLOB SUB_TYPE 1 SEGMENT SIZE 80 CHARACTER SET UTF8;
declare variable alarm_t INTEGER;
declare variable filePos_t bigint;
declare variable fileid_t CHAR(16) CHARACTER SET OCTETS;


declare variable timestmp_mo bigint;
declare variable srcId_mo CHAR(16) CHARACTER SET OCTETS;
declare variable comment_mo BLOB SUB_TYPE 1 SEGMENT SIZE 80 CHARACTER SET UTF8;
declare variable alarm_mo INTEGER;
declare variable filePos_mo bigint;
declare variable fileid_mo CHAR(16) CHARACTER SET OCTETS;

declare variable id_mo CHAR(16) CHARACTER SET OCTETS;
declare variable trackid_mo CHAR(16) CHARACTER SET OCTETS;
declare variable left_mo double precision;
declare variable top_mo double precision;
declare variable right_mo double precision;
declare variable bottom_mo double precision;

declare variable data_mo BLOB SUB_TYPE 0;


declare variable Z double precision;
declare variable Ca double precision;
declare variable Cb double precision;
declare variable Ua double precision;
declare variable Ub double precision;

declare variable flag int;
declare variable resCount int;

begin

resCount = 0;

if(x1 > x2) then
begin
rq_minx = x2;
rq_maxx = x1;
end
else
begin
rq_minx = x1;
rq_maxx = x2;
end

if(y1 > y2) then
begin
rq_miny = y2;
rq_maxy = y1;
end
else
begin
rq_miny = y1;
rq_maxy = y2;
end

for select distinct te.TIMESTMP, te.SRCID, te.COMMENT, te.ALARM,
         te.ID, te.FIRSTTIME, te.x, te.y, te.w, te.h, te.xnext, te.ynext, te.wnext, te.hnext, mo.DATA        
        FROM TRACKELEMENT te , TRACKMOLINK tmol, MOTIONOBJECTS mo
        where (te.TIMESTMP >= :t0) AND (te.TIMESTMP <= :tk) AND (te.SRCID = (:sourceID)) AND
            (te.w >= :w_min) AND (te.w <= :w_max) AND (te.h >= :h_min) AND (te.h <= :h_max) AND
            (te.x-te.w/2 >= :x_min) AND (te.y-te.h/2 >= :y_min) AND (te.x+te.w/2 <= :x_max) AND (te.y+te.h/2 <= :y_max)
            and te.ID=tmol.TRACKID and mo.ID=tmol.MOTIONOBJECTID and mo.TIMESTMP=te.TIMESTMP
        into
        :timestmp_t, :srcId_t, :comment_t, :alarm_t,
        :trackIDres_t, :firsttime_t, :x_t,:y_t,:w_t,:h_t, :xnext_t, :ynext_t, :wnext_t, :hnext_t,
        :data_mo       

    do
    begin

    if(x_t > xnext_t) then
    begin
    minx = xnext_t;
    maxx = x_t;
    end
    else
    begin
    minx = x_t;
    maxx = xnext_t;
    end
    
    if(y_t > ynext_t) then
    begin
    miny = ynext_t;
    maxy = y_t;
    end
    else
    begin
    miny = y_t;
    maxy = ynext_t;
    end
        flag = 0;
    
        if (minx < rq_maxx AND maxx > rq_minx AND miny < rq_maxy AND maxy > rq_miny)  THEN
        begin
            Z = (ynext_t - y_t)*(x2 - x1) - (xnext_t - x_t)*(y2 - y1);
            Ca = (xnext_t - x_t)*(y1 - y_t) - (ynext_t - y_t)*(x1 - x_t);
            Cb = (x2 - x1)*(y1 - y_t) - (y2 - y1)*(x1 - x_t);

            if( Z = 0 ) THEN
            begin
                if(Ca = 0 AND Cb = 0) THEN
                begin
                    flag = 1;
                end
            end
            else
            begin
                Ua = Ca/Z;
                Ub = Cb/Z;

                if( (0 <= Ua) AND (Ua <= 1) AND (0 <= Ub) AND (Ub <= 1) ) THEN
                begin
                    flag = 1;
                end
            end
        end

        if(flag = 1) THEN
        begin
            if(direction > 0 AND Z > 0) THEN
            begin
                flag = 0;
            end
            else if(direction < 0 AND Z < 0) THEN
            begin
                flag = 0;
            end
        end

        if(flag = 1) THEN
        begin
            timestmpRes =  timestmp_t;
            srcIdRes = srcId_t;
            commentRes = comment_t;
            alarmRes = alarm_t;
            filePosRes = filePos_t;
            fileidRes = fileid_t;
            
            trackIDres = trackIDres_t;
            timeRes = firsttime_t;
            xres = x_t;
            yres = y_t;
            wres = w_t;
            hres = h_t;
            xNextRes = xnext_t;
            yNextRes = ynext_t;
            wNextRes = wnext_t;
            hNextRes = hnext_t;
                       
            data = data_mo;
            
            resCount = resCount + 1;
            
            suspend;
        end

        if(resCount = (:elemcount))   then
        begin
        exit;
        end
    end
end;";

    /// <summary>
    /// stored procedure name in Firebird
    /// </summary>
    private const string IndexedProcedureName = "FINDTRACKSWITHINDEXDATA";

    /// <summary>
    /// SQL template string for retrieve data from Firebird
    /// </summary>
    private const string IndexedQueryFormat =
        "select * from FINDTRACKSWITHINDEXDATA({0}, {1}, {2}, {3}, {4}, " +
        "{5}, {6}, @srcid, {7}, {8}, {9}, {10}, {11}, {12}, " +
        "{13}, {14}, {15});";

    /// <summary>
    /// gets SQL query template for stored procedure
    /// </summary>
    protected override string QueryFormat
    {
        // Unlike the plain script, the indexed one joins each TRACKELEMENT row through TRACKMOLINK
        // to the MOTIONOBJECTS row with the same timestamp and returns that row's DATA blob.
        // Select distinct drops duplicate joined rows before the crossing test runs.
        get
        {
            // The sixteen numbered slots plus the @srcid parameter fill the procedure's seventeen
            // inputs in order: {0}-{3} are x1, y1, x2, y2; {4} is direction; {5} and {6} are t0
            // and tk; @srcid is the 16-byte source id; {7} is elemcount; and {8}-{15} are x_min,
            // x_max, y_min, y_max, w_min, w_max, h_min, h_max.
            return IndexedQueryFormat;
        }
    }

    /// <summary>
    /// gets stored procedure name
    /// </summary>
    public override string ProcedureName
    {
        get
        {
            // The script names the procedure unquoted, and Firebird stores unquoted identifiers in
            // upper case, so this constant must match that stored name.
            return IndexedProcedureName;
        }
    }

    /// <summary>
    /// gets SQL script to create or alter stored procedure in DB
    /// </summary>
    protected override string ProcedureScript
    {
        // The script first orders the query line's endpoints into a box. For each candidate row it
        // builds the box of the element's segment from (x,y) to (xnext,ynext) and skips rows whose
        // boxes do not overlap under strict comparisons. Rows that pass get a segment intersection
        // test: Z is the cross product of the two direction vectors, Ua and Ub are Ca/Z and Cb/Z,
        // and a crossing needs both within 0..1. When Z is 0 the segments are parallel and count
        // only if Ca and Cb are also 0, meaning collinear.
        get
        {
            // Example: query line (0,0)-(10,0) and element (5,-5)-(5,5) give Z = 10*10 - 0*0 =
            // 100, Ca = 0*5 - 10*(-5) = 50 and Cb = 10*5 - 0*(-5) = 50, so Ua = Ub = 0.5 and the
            // row matches. A positive direction then drops rows with Z above 0 and a negative one
            // drops Z below 0, so direction 1 rejects this row while 0 or -1 keeps it.
            return IndexedProcedureScript;
        }
    }

    /// <summary>
    /// gets the event GUID that support index data
    /// </summary>
    public override Guid EventTypeId
    {
        get
        {
            // Uses the GUID the runtime associates with TrackElementExEvent, which links this
            // procedure variant to the extended event type.
            return typeof(TrackElementExEvent).GUID;
        }
    }

    /// <summary>
    /// cast trackElementEvent to TrackElementExEvent and returns
    /// *.IndexData value
    /// </summary>
    /// <returns>index data</returns>
    public override byte[] GetIndexFromEvent(TrackElementEvent trackElementEvent)
    {
        // The direct cast throws InvalidCastException for any event that is not a
        // TrackElementExEvent, so only events matching EventTypeId should arrive here. The result
        // is whatever IndexData holds, including null.
        return ((TrackElementExEvent) trackElementEvent).IndexData;
    }
}

/// <summary>
/// extension of TrackSearchCommandBase for old
/// events without index data
/// </summary>
internal class PlainTrackSearchCommand : TrackSearchCommandBase
{
    /// <summary>
    /// stored procedure Firebird script
    /// </summary>
    private const string PlainProcedureScript = @"

create or alter  procedure FindTracks (x1 int, y1 int, x2 int, y2 int, direction int, t0 bigint,  tk bigint,
    sourceID CHAR(16) CHARACTER SET OCTETS, elemcount int,
    x_min int, x_max int, y_min int, y_max int,
    w_min int, w_max int, h_min int, h_max int)
returns
    (timestmpRes bigint, srcIdRes CHAR(16) CHARACTER SET OCTETS,
      commentRes BLOB SUB_TYPE 1 SEGMENT SIZE 80 CHARACTER SET UTF8,
         alarmRes int,
    trackIDres CHAR(16) CHARACTER SET OCTETS, timeRes bigint,
        xres int, yres int, wres int, hres int,
        xNextRes int, yNextRes int, wNextRes int, hNextRes int,
        filePosRes bigint, fileidRes CHAR(16) CHARACTER SET OCTETS)
as

declare variable rq_minx int;
declare variable rq_maxx int;
declare variable rq_miny int;
declare variable rq_maxy int;

declare variable minx int;
declare variable maxx int;
declare variable miny int;
declare variable maxy int;

declare variable trackIDres_t CHAR(16) CHARACTER SET OCTETS;
declare variable firsttime_t bigint;
declare variable x_t int;
declare variable y_t int;
declare variable w_t int;
declare variable h_t int;
declare variable xnext_t int;
declare variable ynext_t int;
declare variable wnext_t int;
declare variable hnext_t int;

declare variable timestmp_t bigint;
declare variable srcId_t CHAR(16) CHARACTER SET OCTETS;
declare variable comment_t BLOB SUB_TYPE 1 SEGMENT SIZE 80 CHARACTER SET UTF8;
declare variable alarm_t INTEGER;
declare variable filePos_t bigint;
declare variable fileid_t CHAR(16) CHARACTER SET OCTETS;


declare variable Z double precision;
declare variable Ca double precision;
declare variable Cb double precision;
declare variable Ua double precision;
declare variable Ub double precision;

declare variable flag int;
declare variable resCount int;

begin
xres = -1; yres = -1; wres = -1; hres = -1;
resCount = 0;

if(x1 > x2) then
begin
rq_minx = x2;
rq_maxx = x1;
end
else
begin
rq_minx = x1;
rq_maxx = x2;
end

if(y1 > y2) then
begin
rq_miny = y2;
rq_maxy = y1;
end
else
begin
rq_miny = y1;
rq_maxy = y2;
end

for select TIMESTMP, SRCID, COMMENT, ALARM,
         ID, FIRSTTIME, x, y, w, h, xnext, ynext, wnext, hnext
        from trackelement
        where (TIMESTMP >= :t0) AND (TIMESTMP <= :tk) AND (SRCID = (:sourceID)) AND
            (w >= :w_min) AND (w <= :w_max) AND (h >= :h_min) AND (h <= :h_max) AND
            (x-w/2 >= :x_min) AND (y-h/2 >= :y_min) AND (x+w/2 <= :x_max) AND (y+h/2 <= :y_max)
        into
        :timestmp_t, :srcId_t, :comment_t, :alarm_t,
        :trackIDres_t, :firsttime_t, :x_t,:y_t,:w_t,:h_t, :xnext_t, :ynext_t, :wnext_t, :hnext_t

    do
    begin

    if(x_t > xnext_t) then
    begin
    minx = xnext_t;
    maxx = x_t;
    end
    else
    begin
    minx = x_t;
    maxx = xnext_t;
    end
    
    if(y_t > ynext_t) then
    begin
    miny = ynext_t;
    maxy = y_t;
    end
    else
    begin
    miny = y_t;
    maxy = ynext_t;
    end
        flag = 0;
    
        if (minx < rq_maxx AND maxx > rq_minx AND miny < rq_maxy AND maxy > rq_miny)  THEN
        begin
            Z = (ynext_t - y_t)*(x2 - x1) - (xnext_t - x_t)*(y2 - y1);
            Ca = (xnext_t - x_t)*(y1 - y_t) - (ynext_t - y_t)*(x1 - x_t);
            Cb = (x2 - x1)*(y1 - y_t) - (y2 - y1)*(x1 - x_t);

            if( Z = 0 ) THEN
            begin
                if(Ca = 0 AND Cb = 0) THEN
                begin
                    flag = 1;
                end
            end
            else
            begin
                Ua = Ca/Z;
                Ub = Cb/Z;

                if( (0 <= Ua) AND (Ua <= 1) AND (0 <= Ub) AND (Ub <= 1) ) THEN
                begin
                    flag = 1;
                end
            end
        end

        if(flag = 1) THEN
        begin
            if(direction > 0 AND Z > 0) THEN
            begin
                flag = 0;
            end
            else if(direction < 0 AND Z < 0) THEN
            begin
                flag = 0;
            end
        end

        if(flag = 1) THEN
        begin
            timestmpRes =  timestmp_t;
            srcIdRes = srcId_t;
            commentRes = comment_t;
            alarmRes = alarm_t;
            filePosRes = filePos_t;
            fileidRes = fileid_t;
            trackIDres = trackIDres_t;
            timeRes = firsttime_t;
            xres = x_t;
            yres = y_t;
            wres = w_t;
            hres = h_t;
            xNextRes = xnext_t;
            yNextRes = ynext_t;
            wNextRes = wnext_t;
            hNextRes = hnext_t;
            resCount = resCount + 1;
            suspend;
        end

        if(resCount = (:elemcount))   then
        begin
        exit;
        end
    end
end;";

    /// <summary>
    /// stored procedure name in Firebird
    /// </summary>
    private const string PlainProcedureName = "FINDTRACKS";

    /// <summary>
    /// SQL template string for retrieve data from Firebird
    /// </summary>
    private const string PlainQueryFormat =
        "select * from FINDTRACKS({0}, {1}, {2}, {3}, {4}, " +
        "{5}, {6}, @srcid, {7}, {8}, {9}, {10}, {11}, {12}, " +
        "{13}, {14}, {15});";

    /// <summary>
    /// gets SQL query template for stored procedure
    /// </summary>
    protected override string QueryFormat
    {
        get
        {
            // Same slot layout as the indexed template, with {0}-{7} and @srcid mapping to x1
            // through elemcount and {8}-{15} to the eight bounds; only the procedure name differs.
            return PlainQueryFormat;
        }
    }

    /// <summary>
    ///  gets stored procedure name
    /// </summary>
    public override string ProcedureName
    {
        get
        {
            // The script declares FindTracks unquoted, which Firebird stores as FINDTRACKS, so the
            // upper-case constant matches the stored name.
            return PlainProcedureName;
        }
    }

    /// <summary>
    /// gets Firebird create or alter stored procedure script
    /// </summary>
    protected override string ProcedureScript
    {
        // The bounds filter, box overlap and crossing test are the same as in the indexed script,
        // but only TRACKELEMENT is read, so result rows have no DATA column. The output
        // coordinates start at -1 and are overwritten before each suspend.
        get
        {
            // Each match is emitted by suspend and increments resCount, which is compared with
            // elemcount after every candidate row. For example, elemcount 50 ends the scan as soon
            // as the fiftieth match is returned.
            return PlainProcedureScript;
        }
    }

    /// <summary>
    /// gets event GUID for old events without index data
    /// </summary>
    public override Guid EventTypeId
    {
        get
        {
            // Plain searches are paired with the base TrackElementEvent type through its runtime
            // GUID.
            return typeof(TrackElementEvent).GUID;
        }
    }
}
