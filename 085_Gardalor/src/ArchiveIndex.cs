/*
 * Installs and describes a Firebird stored procedure that finds track elements whose movement
 * segment crosses a query line. TrackSearchQuery.Create picks one of two concrete queries. Each
 * query supplies the procedure's creation script, its name, a select template that calls it, and
 * the GUID of the event type its rows map to. ExecuteScript has to run against the database before
 * the template is executed, because it issues the CREATE OR ALTER script that defines the
 * procedure.
 */
using System;
using Gardalor.Analysis.TrackerNS;
using FirebirdSql.Data.FirebirdClient;

/// <summary>
/// Common base for the two search variants; callers obtain an instance through Create and then use
/// only the members declared here.
/// </summary>
public abstract class TrackSearchQuery
{
    /// <summary>
    /// Returns the indexed variant when enableTrimIndex is true and the plain one otherwise; the
    /// cast on the first branch only gives the conditional expression a common type.
    /// </summary>
    public static TrackSearchQuery Create(bool enableTrimIndex)
    {
        return enableTrimIndex ? (TrackSearchQuery) new IndexedTrackSearchQuery() : new PlainTrackSearchQuery();
    }

    protected abstract string CommandTemplate { get; }
    
    /// <summary>
    /// Name of the stored procedure that CreateScript defines and CommandTemplate selects from.
    /// </summary>
    public abstract string ProcedureName { get; }
    /// <summary>
    /// A complete CREATE OR ALTER PROCEDURE statement, so running it again replaces the existing
    /// definition instead of failing.
    /// </summary>
    protected abstract string CreateScript { get; }

    /// <summary>
    /// GUID of the .NET event type that this query's rows map to, read from typeof(...).GUID.
    /// </summary>
    public abstract Guid EventTypeId { get; }

    /// <summary>
    /// The command must already be attached to a connection; any database error surfaces as an
    /// exception from ExecuteNonQuery.
    /// </summary>
    public void ExecuteScript(FbCommand command, Guid index, CreateTrackTypeDelegate callback)
    {
        command.CommandText = CreateScript;
        //CREATE PROCEDURE создает новую процедуру, сохраняемую непосредственно в базе данных. Для создания процедуры вы должны быть владельцем процедуры или иметь право PROCEDURE. 
        //CREATE OR ALTER PROCEDURE только создает новую процедуру или заменяет определение существующей процедуры. Если процедура не существует, CREATE OR ALTER PROCEDURE работает как CREATE PROCEDURE. Если процедура существует, CREATE OR ALTER PROCEDURE работает как ALTER PROCEDURE. 

        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Plain rows carry no index data, so the base returns null and callers must accept a null
    /// array.
    /// </summary>
    public virtual byte[] GetIndexFromEvent(TrackElementEvent trackElementEvent)
    {
        return null;
    }
}

/// <summary>
/// Installs and calls FINDTRACKS, which returns TRACKELEMENT rows without index data. For example,
/// with the query line (0,0) to (10,0) and a row moving from (5,-5) to (5,5), the boxes overlap and
/// Z = 10*10 - 0*0 = 100, Ca = 0*5 - 10*(-5) = 50 and Cb = 10*5 - 0*(-5) = 50. That gives Ua = Ub =
/// 0.5, so the row matches. Because Z &gt; 0, it is dropped for a positive direction and kept for
/// zero or a negative one.
/// </summary>
class PlainTrackSearchQuery : TrackSearchQuery
{
    /// <summary>
    /// The procedure sorts x1/x2 and y1/y2 into a query box. It then scans one source's elements in
    /// [t0, tk] whose w and h lie in range and whose whole box (x±w/2, y±h/2) fits inside the x/y
    /// bounds. Each segment (x,y) to (xnext,ynext) must overlap the query box strictly before the
    /// intersection test. If Z = 0 the lines are parallel, and a match requires collinearity (Ca =
    /// Cb = 0). Otherwise Ua = Ca/Z and Ub = Cb/Z must both lie in [0,1]. A positive direction
    /// drops Z &gt; 0, a negative one drops Z &lt; 0, and collinear hits survive either. EXIT stops
    /// once the emitted count equals elemcount.
    /// </summary>
    private const string creationScriptCommandText = @"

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
    /// Has to equal the procedure name written in the creation script.
    /// </summary>
    private const string argmuntsString =  "FINDTRACKS";
    private const string GetProcedureCommandForFibrillePathStringFormat = "select * from FINDTRACKS({0}, {1}, {2}, {3}, {4}, {5}, {6}, @srcid, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15});";

    protected override string CommandTemplate
    {
        get { return GetProcedureCommandForFibrillePathStringFormat; }
    }

    public override string ProcedureName
    {
        get { return argmuntsString; }
    }

    protected override string CreateScript
    {
        get { return creationScriptCommandText; }
    }

    public override Guid EventTypeId
    {
        // Plain rows map to TrackElementEvent.
        get { return typeof (TrackElementEvent).GUID; }
    }
}
