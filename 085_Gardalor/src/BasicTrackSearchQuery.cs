/*
 * Supplies the Firebird script, name and call format for a selectable stored procedure that finds
 * track elements whose step from (x, y) to (xnext, ynext) crosses a query line from (x1, y1) to
 * (x2, y2). The inherited InstallProcedure runs the script. After that, SelectCommandFormat is
 * filled with the query values and its rows are read, one per matching element. These rows carry
 * no index data, so the inherited GetIndexFromEvent yields null for this query.
 */
using System;
using Gardalor.Analysis.TrackerNS;

internal class BasicTrackSearchQuery : TrackSearchQuery {
	/// <summary>
	/// The procedure first sorts the line endpoints into a box. It then scans TRACKELEMENT rows in
	/// t0..tk for one source, keeping boxes whose w and h lie within the bounds and which, with x,
	/// y as centre, fit wholly inside x_min..x_max and y_min..y_max. A step is tested only if its
	/// bounding box strictly overlaps the line's box. Z, Ca and Cb are cross products, and Ua and
	/// Ub are the crossing's fractions along the line and the step, both required in 0..1. When Z =
	/// 0, the row matches only if Ca and Cb are 0, meaning the segments are collinear.
	/// </summary>
	private const string ProcedureScriptText = "\r\n\r\ncreate or alter  procedure FindTracks (x1 int, y1 int, x2 int, y2 int, direction int, t0 bigint,  tk bigint,\r\n    sourceID CHAR(16) CHARACTER SET OCTETS, elemcount int,\r\n    x_min int, x_max int, y_min int, y_max int,\r\n    w_min int, w_max int, h_min int, h_max int)\r\nreturns\r\n    (timestmpRes bigint, srcIdRes CHAR(16) CHARACTER SET OCTETS,\r\n      commentRes BLOB SUB_TYPE 1 SEGMENT SIZE 80 CHARACTER SET UTF8,\r\n         alarmRes int,\r\n    trackIDres CHAR(16) CHARACTER SET OCTETS, timeRes bigint,\r\n        xres int, yres int, wres int, hres int,\r\n        xNextRes int, yNextRes int, wNextRes int, hNextRes int,\r\n        filePosRes bigint, fileidRes CHAR(16) CHARACTER SET OCTETS)\r\nas\r\n\r\ndeclare variable rq_minx int;\r\ndeclare variable rq_maxx int;\r\ndeclare variable rq_miny int;\r\ndeclare variable rq_maxy int;\r\n\r\ndeclare variable minx int;\r\ndeclare variable maxx int;\r\ndeclare variable miny int;\r\ndeclare variable maxy int;\r\n\r\ndeclare variable trackIDres_t CHAR(16) CHARACTER SET OCTETS;\r\ndeclare variable firsttime_t bigint;\r\ndeclare variable x_t int;\r\ndeclare variable y_t int;\r\ndeclare variable w_t int;\r\ndeclare variable h_t int;\r\ndeclare variable xnext_t int;\r\ndeclare variable ynext_t int;\r\ndeclare variable wnext_t int;\r\ndeclare variable hnext_t int;\r\n\r\ndeclare variable timestmp_t bigint;\r\ndeclare variable srcId_t CHAR(16) CHARACTER SET OCTETS;\r\ndeclare variable comment_t BLOB SUB_TYPE 1 SEGMENT SIZE 80 CHARACTER SET UTF8;\r\ndeclare variable alarm_t INTEGER;\r\ndeclare variable filePos_t bigint;\r\ndeclare variable fileid_t CHAR(16) CHARACTER SET OCTETS;\r\n\r\n\r\ndeclare variable Z double precision;\r\ndeclare variable Ca double precision;\r\ndeclare variable Cb double precision;\r\ndeclare variable Ua double precision;\r\ndeclare variable Ub double precision;\r\n\r\ndeclare variable flag int;\r\ndeclare variable resCount int;\r\n\r\nbegin\r\nxres = -1; yres = -1; wres = -1; hres = -1;\r\nresCount = 0;\r\n\r\nif(x1 > x2) then\r\nbegin\r\nrq_minx = x2;\r\nrq_maxx = x1;\r\nend\r\nelse\r\nbegin\r\nrq_minx = x1;\r\nrq_maxx = x2;\r\nend\r\n\r\nif(y1 > y2) then\r\nbegin\r\nrq_miny = y2;\r\nrq_maxy = y1;\r\nend\r\nelse\r\nbegin\r\nrq_miny = y1;\r\nrq_maxy = y2;\r\nend\r\n\r\nfor select TIMESTMP, SRCID, COMMENT, ALARM,\r\n         ID, FIRSTTIME, x, y, w, h, xnext, ynext, wnext, hnext\r\n        from trackelement\r\n        where (TIMESTMP >= :t0) AND (TIMESTMP <= :tk) AND (SRCID = (:sourceID)) AND\r\n            (w >= :w_min) AND (w <= :w_max) AND (h >= :h_min) AND (h <= :h_max) AND\r\n            (x-w/2 >= :x_min) AND (y-h/2 >= :y_min) AND (x+w/2 <= :x_max) AND (y+h/2 <= :y_max)\r\n        into\r\n        :timestmp_t, :srcId_t, :comment_t, :alarm_t,\r\n        :trackIDres_t, :firsttime_t, :x_t,:y_t,:w_t,:h_t, :xnext_t, :ynext_t, :wnext_t, :hnext_t\r\n\r\n    do\r\n    begin\r\n\r\n    if(x_t > xnext_t) then\r\n    begin\r\n    minx = xnext_t;\r\n    maxx = x_t;\r\n    end\r\n    else\r\n    begin\r\n    minx = x_t;\r\n    maxx = xnext_t;\r\n    end\r\n    \r\n    if(y_t > ynext_t) then\r\n    begin\r\n    miny = ynext_t;\r\n    maxy = y_t;\r\n    end\r\n    else\r\n    begin\r\n    miny = y_t;\r\n    maxy = ynext_t;\r\n    end\r\n        flag = 0;\r\n    \r\n        if (minx < rq_maxx AND maxx > rq_minx AND miny < rq_maxy AND maxy > rq_miny)  THEN\r\n        begin\r\n            Z = (ynext_t - y_t)*(x2 - x1) - (xnext_t - x_t)*(y2 - y1);\r\n            Ca = (xnext_t - x_t)*(y1 - y_t) - (ynext_t - y_t)*(x1 - x_t);\r\n            Cb = (x2 - x1)*(y1 - y_t) - (y2 - y1)*(x1 - x_t);\r\n\r\n            if( Z = 0 ) THEN\r\n            begin\r\n                if(Ca = 0 AND Cb = 0) THEN\r\n                begin\r\n                    flag = 1;\r\n                end\r\n            end\r\n            else\r\n            begin\r\n                Ua = Ca/Z;\r\n                Ub = Cb/Z;\r\n\r\n                if( (0 <= Ua) AND (Ua <= 1) AND (0 <= Ub) AND (Ub <= 1) ) THEN\r\n                begin\r\n                    flag = 1;\r\n                end\r\n            end\r\n        end\r\n\r\n        if(flag = 1) THEN\r\n        begin\r\n            if(direction > 0 AND Z > 0) THEN\r\n            begin\r\n                flag = 0;\r\n            end\r\n            else if(direction < 0 AND Z < 0) THEN\r\n            begin\r\n                flag = 0;\r\n            end\r\n        end\r\n\r\n        if(flag = 1) THEN\r\n        begin\r\n            timestmpRes =  timestmp_t;\r\n            srcIdRes = srcId_t;\r\n            commentRes = comment_t;\r\n            alarmRes = alarm_t;\r\n            filePosRes = filePos_t;\r\n            fileidRes = fileid_t;\r\n            trackIDres = trackIDres_t;\r\n            timeRes = firsttime_t;\r\n            xres = x_t;\r\n            yres = y_t;\r\n            wres = w_t;\r\n            hres = h_t;\r\n            xNextRes = xnext_t;\r\n            yNextRes = ynext_t;\r\n            wNextRes = wnext_t;\r\n            hNextRes = hnext_t;\r\n            resCount = resCount + 1;\r\n            suspend;\r\n        end\r\n\r\n        if(resCount = (:elemcount))   then\r\n        begin\r\n        exit;\r\n        end\r\n    end\r\nend;";

	/// <summary>
	/// Firebird stores the script's unquoted identifier in upper case, so this is the name the
	/// procedure has once installed.
	/// </summary>
	private const string ProcedureNameText = "FINDTRACKS";

	private const string SelectCommandFormatText = "select * from FINDTRACKS({0}, {1}, {2}, {3}, {4}, {5}, {6}, @srcid, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15});";

	protected override string SelectCommandFormat {
		get {
			return SelectCommandFormatText;
		}
	}

	public override string ProcedureName {
		get {
			return ProcedureNameText;
		}
	}

	protected override string ProcedureScript {
		get {
			return ProcedureScriptText;
		}
	}

	/// <summary>
	/// Results are tagged with the GUID of the TrackElementEvent type.
	/// </summary>
	public override Guid EventTypeId {
		get {
			return typeof(TrackElementEvent).GUID;
		}
	}
}
