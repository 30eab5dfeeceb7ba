/*
 * Track search variant that runs the line-crossing query over TRACKELEMENT rows alone, without
 * motion-object data. It gives the TrackSearchCommand base its Firebird CREATE OR ALTER script,
 * the procedure name FINDTRACKS, and the select format that calls it. It reports TrackElementEvent
 * as its event type and keeps the base GetIndexFromEvent, which returns null.
 */
using System;
using System.Linq;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

class PlainTrackSearch : TrackSearchCommand
{
	/// <summary>
	/// Procedure body: xres..hres start at -1, and rows pass when TIMESTMP lies in t0..tk
	/// inclusive, SRCID matches, w and h fall within their limits, and the centred box (x±w/2,
	/// y±h/2) sits inside the x/y limits. The step (x,y)→(xnext,ynext) must overlap the bounding
	/// box of the drawn line (x1,y1)→(x2,y2). Z, Ca and Cb then give Ua=Ca/Z along the line and
	/// Ub=Cb/Z along the step, and both lying in 0..1 means a crossing, endpoints included. Z=0
	/// (parallel) counts only when Ca and Cb are also 0, that is, when the step is collinear.
	/// </summary>
	private const string FindTracksScript
		= @"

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

        if(elemcount > 0 AND resCount = (:elemcount))   then
        begin
        exit;
        end
    end
end;";
	/// <summary>
	/// Same name as the procedure created by the script, which Firebird stores upper-cased as
	/// FINDTRACKS.
	/// </summary>
	private const string FindTracksProcedure = "FINDTRACKS";
	private const string FindTracksSelect
		= "select * from FINDTRACKS({0}, {1}, {2}, {3}, {4}, {5}, {6}, @srcid, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15});";
	protected override string SelectQueryFormat
	{
		get { return FindTracksSelect; }
	}

	public override string ProcedureName
	{
		get { return FindTracksProcedure; }
	}

	protected override string CreateScript
	{
		get { return FindTracksScript; }
	}

	/// <summary>
	/// The CLR GUID of TrackElementEvent, which the indexed search replaces with
	/// TrackElementExEvent's.
	/// </summary>
	public override Guid EventTypeId
	{
		get { return typeof(TrackElementEvent).GUID; }
	}
}
