/*
 * Supplies FINDTRACKSWITHINDEXDATA, the variant of the track search that also returns each match's
 * index data. It runs the same line-crossing, place, size, time and limit tests as FindTracks, but
 * joins TRACKELEMENT to MOTIONOBJECTS through TRACKMOLINK and adds the motion object's DATA blob
 * as an output column. ArchiveQuery.Create returns this class when index data is requested, and
 * its EventTypeGuid and GetIndexFromEvent work with TrackElementExEvent, whose IndexData is what
 * GetIndexFromEvent returns.
 */
using FirebirdSql.Data.FirebirdClient;
using global::Gardalor.Analysis.TrackerNS;
using System;
using System.Linq;

internal class IndexedTrackQuery : ArchiveQuery
{
	/// <summary>
	/// Upper case to match the unquoted name in the create script, as Firebird stores it.
	/// </summary>
	private const string ProcName = "FINDTRACKSWITHINDEXDATA";

	/// <summary>
	/// The join keeps only motion objects linked to the element through TRACKMOLINK that carry the
	/// same TIMESTMP. Distinct drops only rows that repeat every selected column, so an element
	/// linked to several objects with different DATA yields one row per object, and each such row
	/// is tested and counted toward elemcount on its own. The place test uses box edges at x ± w/2
	/// with integer halving: x = 32500 and w = 6500 give 29250..35750, which passes only if x_min
	/// &lt;= 29250 and x_max &gt;= 35750.
	/// </summary>
	private const string CreateProcedureScript = "\r\nCREATE OR ALTER PROCEDURE FINDTRACKSWITHINDEXDATA (\r\n    X1 Integer,\r\n    Y1 Integer,\r\n    X2 Integer,\r\n    Y2 Integer,\r\n    DIRECTION Integer,\r\n    T0 Bigint,\r\n    TK Bigint,\r\n    SOURCEID Char(16) CHARACTER SET OCTETS,\r\n    ELEMCOUNT Integer,\r\n    X_MIN Integer,\r\n    X_MAX Integer,\r\n    Y_MIN Integer,\r\n    Y_MAX Integer,\r\n    W_MIN Integer,\r\n    W_MAX Integer,\r\n    H_MIN Integer,\r\n    H_MAX Integer )\r\nRETURNS (\r\n    TIMESTMPRES Bigint,\r\n    SRCIDRES Char(16) CHARACTER SET OCTETS,\r\n    COMMENTRES Blob sub_type 1,\r\n    ALARMRES Integer,\r\n    TRACKIDRES Char(16) CHARACTER SET OCTETS,\r\n    TIMERES Bigint,\r\n    XRES Integer,\r\n    YRES Integer,\r\n    WRES Integer,\r\n    HRES Integer,\r\n    XNEXTRES Integer,\r\n    YNEXTRES Integer,\r\n    WNEXTRES Integer,\r\n    HNEXTRES Integer,\r\n    DATA Blob sub_type 0,\r\n    FILEPOSRES Bigint,\r\n    FILEIDRES Char(16) CHARACTER SET OCTETS )\r\nAS\r\ndeclare variable rq_minx int;\r\ndeclare variable rq_maxx int;\r\ndeclare variable rq_miny int;\r\ndeclare variable rq_maxy int;\r\n\r\ndeclare variable minx int;\r\ndeclare variable maxx int;\r\ndeclare variable miny int;\r\ndeclare variable maxy int;\r\n\r\ndeclare variable trackIDres_t CHAR(16) CHARACTER SET OCTETS;\r\ndeclare variable firsttime_t bigint;\r\ndeclare variable x_t int;\r\ndeclare variable y_t int;\r\ndeclare variable w_t int;\r\ndeclare variable h_t int;\r\ndeclare variable xnext_t int;\r\ndeclare variable ynext_t int;\r\ndeclare variable wnext_t int;\r\ndeclare variable hnext_t int;\r\n\r\ndeclare variable timestmp_t bigint;\r\ndeclare variable srcId_t CHAR(16) CHARACTER SET OCTETS;\r\ndeclare variable comment_t BLOB SUB_TYPE 1 SEGMENT SIZE 80 CHARACTER SET UTF8;\r\ndeclare variable alarm_t INTEGER;\r\ndeclare variable filePos_t bigint;\r\ndeclare variable fileid_t CHAR(16) CHARACTER SET OCTETS;\r\n\r\n\r\ndeclare variable timestmp_mo bigint;\r\ndeclare variable srcId_mo CHAR(16) CHARACTER SET OCTETS;\r\ndeclare variable comment_mo BLOB SUB_TYPE 1 SEGMENT SIZE 80 CHARACTER SET UTF8;\r\ndeclare variable alarm_mo INTEGER;\r\ndeclare variable filePos_mo bigint;\r\ndeclare variable fileid_mo CHAR(16) CHARACTER SET OCTETS;\r\n\r\ndeclare variable id_mo CHAR(16) CHARACTER SET OCTETS;\r\ndeclare variable trackid_mo CHAR(16) CHARACTER SET OCTETS;\r\ndeclare variable left_mo double precision;\r\ndeclare variable top_mo double precision;\r\ndeclare variable right_mo double precision;\r\ndeclare variable bottom_mo double precision;\r\n\r\ndeclare variable data_mo BLOB SUB_TYPE 0;\r\n\r\n\r\ndeclare variable Z double precision;\r\ndeclare variable Ca double precision;\r\ndeclare variable Cb double precision;\r\ndeclare variable Ua double precision;\r\ndeclare variable Ub double precision;\r\n\r\ndeclare variable flag int;\r\ndeclare variable resCount int;\r\n\r\nbegin\r\n\r\nresCount = 0;\r\n\r\nif(x1 > x2) then\r\nbegin\r\nrq_minx = x2;\r\nrq_maxx = x1;\r\nend\r\nelse\r\nbegin\r\nrq_minx = x1;\r\nrq_maxx = x2;\r\nend\r\n\r\nif(y1 > y2) then\r\nbegin\r\nrq_miny = y2;\r\nrq_maxy = y1;\r\nend\r\nelse\r\nbegin\r\nrq_miny = y1;\r\nrq_maxy = y2;\r\nend\r\n\r\nfor select distinct te.TIMESTMP, te.SRCID, te.COMMENT, te.ALARM,\r\n         te.ID, te.FIRSTTIME, te.x, te.y, te.w, te.h, te.xnext, te.ynext, te.wnext, te.hnext, mo.DATA        \r\n        FROM TRACKELEMENT te , TRACKMOLINK tmol, MOTIONOBJECTS mo\r\n        where (te.TIMESTMP >= :t0) AND (te.TIMESTMP <= :tk) AND (te.SRCID = (:sourceID)) AND\r\n            (te.w >= :w_min) AND (te.w <= :w_max) AND (te.h >= :h_min) AND (te.h <= :h_max) AND\r\n            (te.x-te.w/2 >= :x_min) AND (te.y-te.h/2 >= :y_min) AND (te.x+te.w/2 <= :x_max) AND (te.y+te.h/2 <= :y_max)\r\n            and te.ID=tmol.TRACKID and mo.ID=tmol.MOTIONOBJECTID and mo.TIMESTMP=te.TIMESTMP\r\n        into\r\n        :timestmp_t, :srcId_t, :comment_t, :alarm_t,\r\n        :trackIDres_t, :firsttime_t, :x_t,:y_t,:w_t,:h_t, :xnext_t, :ynext_t, :wnext_t, :hnext_t,\r\n        :data_mo       \r\n\r\n    do\r\n    begin\r\n\r\n    if(x_t > xnext_t) then\r\n    begin\r\n    minx = xnext_t;\r\n    maxx = x_t;\r\n    end\r\n    else\r\n    begin\r\n    minx = x_t;\r\n    maxx = xnext_t;\r\n    end\r\n    \r\n    if(y_t > ynext_t) then\r\n    begin\r\n    miny = ynext_t;\r\n    maxy = y_t;\r\n    end\r\n    else\r\n    begin\r\n    miny = y_t;\r\n    maxy = ynext_t;\r\n    end\r\n        flag = 0;\r\n    \r\n        if (minx < rq_maxx AND maxx > rq_minx AND miny < rq_maxy AND maxy > rq_miny)  THEN\r\n        begin\r\n            Z = (ynext_t - y_t)*(x2 - x1) - (xnext_t - x_t)*(y2 - y1);\r\n            Ca = (xnext_t - x_t)*(y1 - y_t) - (ynext_t - y_t)*(x1 - x_t);\r\n            Cb = (x2 - x1)*(y1 - y_t) - (y2 - y1)*(x1 - x_t);\r\n\r\n            if( Z = 0 ) THEN\r\n            begin\r\n                if(Ca = 0 AND Cb = 0) THEN\r\n                begin\r\n                    flag = 1;\r\n                end\r\n            end\r\n            else\r\n            begin\r\n                Ua = Ca/Z;\r\n                Ub = Cb/Z;\r\n\r\n                if( (0 <= Ua) AND (Ua <= 1) AND (0 <= Ub) AND (Ub <= 1) ) THEN\r\n                begin\r\n                    flag = 1;\r\n                end\r\n            end\r\n        end\r\n\r\n        if(flag = 1) THEN\r\n        begin\r\n            if(direction > 0 AND Z > 0) THEN\r\n            begin\r\n                flag = 0;\r\n            end\r\n            else if(direction < 0 AND Z < 0) THEN\r\n            begin\r\n                flag = 0;\r\n            end\r\n        end\r\n\r\n        if(flag = 1) THEN\r\n        begin\r\n            timestmpRes =  timestmp_t;\r\n            srcIdRes = srcId_t;\r\n            commentRes = comment_t;\r\n            alarmRes = alarm_t;\r\n            filePosRes = filePos_t;\r\n            fileidRes = fileid_t;\r\n            \r\n            trackIDres = trackIDres_t;\r\n            timeRes = firsttime_t;\r\n            xres = x_t;\r\n            yres = y_t;\r\n            wres = w_t;\r\n            hres = h_t;\r\n            xNextRes = xnext_t;\r\n            yNextRes = ynext_t;\r\n            wNextRes = wnext_t;\r\n            hNextRes = hnext_t;\r\n                       \r\n            data = data_mo;\r\n            \r\n            resCount = resCount + 1;\r\n            \r\n            suspend;\r\n        end\r\n\r\n        if(resCount = (:elemcount))   then\r\n        begin\r\n        exit;\r\n        end\r\n    end\r\nend;";

	/// <summary>
	/// Same argument order as the FindTracks select, so ComposeSearchByTrackerBounds fills both
	/// alike; the extra DATA column sits between HNEXTRES and FILEPOSRES in the result.
	/// </summary>
	private const string SelectScript = "select * from FINDTRACKSWITHINDEXDATA({0}, {1}, {2}, {3}, {4}, {5}, {6}, @srcid, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15});";

	protected override string SelectTemplate
	{
		get
		{
			return SelectScript;
		}
	}

	public override string ProcedureName
	{
		get
		{
			return ProcName;
		}
	}

	/// <summary>
	/// ArchiveQuery.ExecuteScript runs this text, and create or alter replaces any procedure of the
	/// same name.
	/// </summary>
	protected override string CreateScript
	{
		get
		{
			return CreateProcedureScript;
		}
	}

	/// <summary>
	/// Identified by the CLR GUID of TrackElementExEvent, unlike the plain query's
	/// TrackElementEvent.
	/// </summary>
	public override Guid EventTypeGuid
	{
		get
		{
			return typeof(TrackElementExEvent).GUID;
		}
	}

	/// <summary>
	/// The cast goes through object, so an event of any other runtime type throws
	/// InvalidCastException here, while the base class returns null for every event.
	/// </summary>
	public override byte[] GetIndexFromEvent(TrackElementEvent trackElementEvent)
	{
		return ((TrackElementExEvent)(object)trackElementEvent).IndexData;
	}
}
