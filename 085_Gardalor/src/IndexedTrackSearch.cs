/*
 * Track search variant whose Firebird procedure also returns motion-object data for each matching
 * track element. It supplies the TrackSearchCommand base with three strings: the CREATE OR ALTER
 * script, the procedure name, and the select format used to call it. The base installs the
 * procedure by running that script through ExecuteCreateScript. The event type it reports is
 * TrackElementExEvent, and GetIndexFromEvent pulls that event's IndexData instead of the base's
 * null.
 */
using System;
using System.Linq;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

class IndexedTrackSearch : TrackSearchCommand
{
	/// <summary>
	/// Must match the name in the CREATE OR ALTER header of the script, since the select calls the
	/// procedure by this name; Firebird folds unquoted identifiers to upper case.
	/// </summary>
	private const string FindTracksWithIndexDataProcedure = "FINDTRACKSWITHINDEXDATA";

	/// <summary>
	/// Firebird procedure that takes rows from TRACKELEMENT joined through TRACKMOLINK to
	/// MOTIONOBJECTS with equal timestamps, filtered by the time window t0..tk inclusive, the
	/// source, width and height limits, and the element box (x±w/2, y±h/2) lying inside the x/y
	/// limits. Each step (x,y)→(xnext,ynext) is tested against the drawn line (x1,y1)→(x2,y2): the
	/// boxes must overlap, then Ua and Ub, the positions along the line and along the step, must
	/// both lie in 0..1, and parallel steps count only if collinear. For example, line (0,0)→(10,0)
	/// and step (5,-5)→(5,5) give Z=100 and Ua=Ub=0.5, which is a hit.
	/// </summary>
	private const string FindTracksWithIndexDataScript =
@"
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

        if(elemcount > 0 AND resCount = (:elemcount))   then
        begin
        exit;
        end
    end
end;";
	private const string FindTracksWithIndexDataSelect
		= "select * from FINDTRACKSWITHINDEXDATA({0}, {1}, {2}, {3}, {4}, {5}, {6}, @srcid, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15});";
	protected override string SelectQueryFormat
	{
		get { return FindTracksWithIndexDataSelect; }
	}

	protected override string CreateScript
	{
		get { return FindTracksWithIndexDataScript; }
	}

	public override string ProcedureName
	{
		get { return FindTracksWithIndexDataProcedure; }
	}

	/// <summary>
	/// Identifies the event type by the CLR GUID of TrackElementExEvent, whereas the plain search
	/// reports TrackElementEvent.
	/// </summary>
	public override Guid EventTypeId
	{
		get { return typeof(TrackElementExEvent).GUID; }
	}

	/// <summary>
	/// Casts to TrackElementExEvent, so passing a plain TrackElementEvent throws
	/// InvalidCastException; returns that event's IndexData.
	/// </summary>
	public override byte[] GetIndexFromEvent(TrackElementEvent trackElementEvent)
	{
		return ((TrackElementExEvent)trackElementEvent).IndexData;
	}
}
