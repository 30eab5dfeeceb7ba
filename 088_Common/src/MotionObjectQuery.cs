/*
 * Searches stored motion objects in PostgreSQL and turns each matching row into a FramePartLink.
 * FindFrameParts opens a connection, has GenerateVectorSearchQuery fill in the command text and
 * parameters, then reads the rows by column position. The query combines per-source time windows
 * with optional archive-bound, class, subclass and rectangle filters. When the pattern carries a
 * usable embedding, it also joins moembeddings and filters by cube distance. Rows are ordered by
 * time and id and capped at searchParams.objectsNum.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using InteractiveSearch.Common;
using InteractiveSearch.Common.Indexes;
using Npgsql;


static class MotionObjectQuery
{
    /// <summary>
    /// Scales a pattern's Score into the embedding distance threshold. For a VehicleIndex, whose
    /// Score reads 94.9, the threshold becomes 94.9 × 0.77 ≈ 73.07.
    /// </summary>
    private const double _threshFactor = 0.77;

    /// <summary>
    /// Returns the number of links read, or 0 if anything throws. Because links is created before
    /// the try, after a failure it still holds the rows added before the exception.
    /// </summary>
    public static int FindFrameParts(PostgresConnector controller, List<Guid> sourceIds, InteractiveSearchParams searchParams, DateTime minArcTime, out List<FramePartLink> links)
    {
        links = new List<FramePartLink>();
        try
        {
            using (var connection = controller.OpenConnection())
            using (var command    = new NpgsqlCommand(string.Empty, connection))
            {
                GenerateVectorSearchQuery(command, sourceIds, searchParams, minArcTime);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are read by position from select *, so these indices follow the
                        // declared column order of motionobjects. The joined moembeddings columns
                        // come after index 12 and are not read.
                        var srcId   = Guid.Parse(reader.GetString(4));
                        var id      = Guid.Parse(reader.GetString(1));
                        // Times are stored as DateTime.ToBinary values, so FromBinary restores
                        // them. A null in column 5 gives Guid.Empty as the GroupId.
                        var time    = DateTime.FromBinary(reader.GetInt64(0));
                        var l       = reader.GetDouble(6);
                        var t       = reader.GetDouble(7);
                        var r       = reader.GetDouble(8);
                        var b       = reader.GetDouble(9);
                        var data    = (byte [])reader.GetValue(10);
                        var groupId = reader.IsDBNull(5) ? Guid.Empty : Guid.Parse(reader.GetString(5));

                        var link = new FramePartLink(srcId, id, time, null, new Rect(new Point(l, t), new Point(r, b)),
                                                     data, FramePartLinkType.MotionObject) {GroupId = groupId};
                        links.Add(link);
                    }
                }
            }


            return links.Count;
        }
        catch (Exception ex)
        {
            PluginContext.LogManager?.LogException(ex, "");
            return 0;
        }
    }

    private static void GenerateVectorSearchQuery(NpgsqlCommand command, List<Guid> sourceIds, InteractiveSearchParams searchParams, DateTime minArcTime)
    {
        var srcQuery = "";
        // Source i is paired with searchParams.ChannelParams[i], so ChannelParams needs at least
        // as many entries as sourceIds. Each source gets its own suffixed parameters and a window
        // that excludes FromTime and includes ToTime.
        for (var i = 0; i < sourceIds.Count; i++)
        {
            var netSrcId = sourceIds [i].ToString();
            if (i > 0)
                srcQuery += " OR ";

            srcQuery += $"(mo.srcid = @srcid{i} and mo.timestmp > @starttime{i} and mo.timestmp <= @endtime{i})";

            command.Parameters.AddWithValue($"@srcid{i}", netSrcId);
            command.Parameters.Add(new NpgsqlParameter($"@starttime{i}", DbType.Int64) {Value = searchParams.ChannelParams [i].FromTime.ToBinary()});
            command.Parameters.Add(new NpgsqlParameter($"@endtime{i}", DbType.Int64) {Value   = searchParams.ChannelParams [i].ToTime.ToBinary()});
        }

        var indexatorClasses    = new List<PossibleClasses>();
        var indexatorSubClasses = new List<int>();
        var hasIndex            = false;
        float [] featPlate      = null;
        float [] featBody       = null;
        double    embThresh     = 0;
        List<ObjectColor> drawnColors = null;
        var                        objSubclassQuery       = "";

        if (searchParams.IndexatorParams != null)
        {
            indexatorClasses    = searchParams.IndexatorParams.GetDesiredClasses();
            indexatorSubClasses = searchParams.IndexatorParams.GetDesiredSubClasses();
            var indexator = searchParams.IndexatorParams;

            // Vector search is considered only when exactly one class is requested, that class is
            // Vehicle or Person, and at least one pattern index exists. Only the first pattern
            // index is used.
            if (indexatorClasses.Count == 1 &&
                (indexatorClasses [0] == PossibleClasses.Vehicle || indexatorClasses [0] == PossibleClasses.Person) &&
                indexator.DeserializedPatternIndexes.Count > 0)
            {
                var baseIndex = ((McIndex) indexator.DeserializedPatternIndexes [0]).ObjectIndex;
                float [] featEmbeddings = null;

                if (baseIndex is PersonIndex personIndex)
                {
                    featEmbeddings = personIndex.Embedding;
                    embThresh      = baseIndex.Score * _threshFactor;

                    if (personIndex.IsDrawn)
                        drawnColors = personIndex.Colors;
                }

                if (baseIndex is VehicleIndex vehicleIndex)
                {
                    featEmbeddings = vehicleIndex.Embedding;
                    embThresh      = baseIndex.Score * _threshFactor;

                    if (vehicleIndex.IsDrawn)
                        drawnColors = new List<ObjectColor>() {vehicleIndex.Color, vehicleIndex.Color};
                }

                // feat1 takes the first half of the embedding and feat2 the second. Six values
                // split into indices 0–2 and 3–5, while five values give 0–1 and 2–3 and leave
                // index 4 out. A drawn pattern sets drawnColors and so skips this.
                if (drawnColors == null && featEmbeddings != null && featEmbeddings.Length > 0)
                {
                    featPlate = new float [featEmbeddings.Length / 2];
                    for (var i = 0; i < featPlate.Length; i++)
                        featPlate [i] = featEmbeddings [i];

                    featBody = new float [featEmbeddings.Length / 2];
                    for (var i = 0; i < featBody.Length; i++)
                        featBody [i] = featEmbeddings [i + featEmbeddings.Length / 2];

                    hasIndex = true;
                }
            }
        }

        var minTime = "";
        // DateTime.MinValue means no lower archive bound, so the clause and its parameter are
        // added only for other values.
        if (minArcTime != DateTime.MinValue)
        {
            minTime = "AND mo.timestmp >= @minArcTime";
            var minTimeParameter = new NpgsqlParameter("@minArcTime", DbType.Int64) {Value = minArcTime.ToBinary()};
            command.Parameters.Add(minTimeParameter);
        }

        var objClassQuery    = GetClassQuery(indexatorClasses);
        objSubclassQuery = GetSubclassQuery(indexatorSubClasses);

        var queryClassPart    = objClassQuery != "" ? "AND " + objClassQuery : "";
        var querySubclassPart = objSubclassQuery != "" ? "AND " + objSubclassQuery : "";
        var vecTablePart      = hasIndex ? ", moembeddings me" : "";
        var vecCondPart       = hasIndex ? $"AND mo.id = me.moid" : "";
        var colorPart         = "";
        // Both halves must be closer than the same threshold, measured as the cube distance
        // between cubes built from the stored arrays and the pattern arrays.
        var vecQueryPart      = hasIndex ? $"AND cube(me.feat1) <-> cube(@pattEmb1) < @embThr " +
                                           $"AND cube(me.feat2) <-> cube(@pattEmb2) < @embThr " : "";
        if (hasIndex)
        {
            command.Parameters.AddWithValue("@embThr", embThresh);
            command.Parameters.AddWithValue("@pattEmb1", featPlate);
            command.Parameters.AddWithValue("@pattEmb2", featBody);
        }

        // A WPF Rect takes x, y, width and height, so this reference spans 0.01 to 1.0. A place
        // that contains it adds no position filter. Otherwise only boxes that overlap the place
        // are kept, with touching edges counted as overlap.
        var placeCond  = searchParams.place.Contains(new Rect(0.01, 0.01, 0.99, 0.99));
        var rectQuery  = "";
        if (!placeCond)
        {
            rectQuery =  "AND @r >= l AND @b >= t AND @l <= r AND @t <= b";
            command.Parameters.AddWithValue("@r", searchParams.place.Right);
            command.Parameters.AddWithValue("@b", searchParams.place.Bottom);
            command.Parameters.AddWithValue("@l", searchParams.place.Left);
            command.Parameters.AddWithValue("@t", searchParams.place.Top);
        }


        var resultQuery = $"select * from motionobjects mo{vecTablePart} " +
                          $"where ({srcQuery}) {vecCondPart} {minTime} {queryClassPart} {querySubclassPart} {rectQuery} {colorPart} {vecQueryPart}" +
                          $"ORDER BY mo.timestmp, mo.id limit {searchParams.objectsNum};";

        command.CommandText = resultQuery;
    }


    /// <summary>
    /// Builds an OR of objtype equality tests in parentheses. For two classes whose enum values are
    /// 1 and 2 this gives (mo.objtype = 1 OR mo.objtype = 2). An empty list gives an empty string.
    /// </summary>
    private static string GetClassQuery(IReadOnlyList<PossibleClasses> indexatorClasses)
    {
        var query = "";

        if (indexatorClasses.Count > 0)
        {
            query = "(";
            for (var i = 0; i < indexatorClasses.Count; i++)
            {
                if (i > 0)
                    query += " OR ";

                query += $"mo.objtype = {(int) indexatorClasses [i]}";
            }

            query += ")";
        }

        return query;
    }

    /// <summary>
    /// A null list, an empty list, or a list whose first value is 0 means no subclass filter.
    /// Otherwise every value is ORed in, so a 0 after the first position is matched literally.
    /// </summary>
    private static string GetSubclassQuery(IReadOnlyList<int> indexatorSubClasses)
    {
        if (indexatorSubClasses == null || indexatorSubClasses.Count == 0)
            return "";

        if (indexatorSubClasses [0] == 0)
            return "";

        var query = "(";
        for (var i = 0; i < indexatorSubClasses.Count; i++)
        {
            if (i > 0)
                query += " OR ";

            query += $"mo.objsubtype = {indexatorSubClasses [i]}";
        }

        query += ")";

        return query;
    }
}
