/*
 * Defines row classes for the source statistics tables, each with a static Map that turns a
 * positional value array into an instance. Integer columns go through Convert.ToInt32, so the
 * reader may return any numeric type, and nullable columns are tested for null before converting.
 * Several classes also carry properties that Map never sets; these keep their defaults until other
 * code fills them.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// Rows of the source's statistics tables. Each Map reads a row by column position, in the
    /// column order of the statistics readers' queries.
    /// </summary>
    public class SourceDbStatisticsGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int GroupType { get; set; }
        public int IntervalType { get; set; }
        public int? Day { get; set; }
        public int SignificantDayOffset { get; set; }

        /// <summary>
        /// Map does not read GroupName through Tags, so after Map they stay null or zero.
        /// </summary>
        public string GroupName { get; set; }
        public string GroupValue { get; set; }
        public long StartDateTime { get; set; }
        public long EndDateTime { get; set; }
        public long EndDateTimeWithNext { get; set; }
        public long Count { get; set; }
        public long Duration { get; set; }
        public string Tags { get; set; }

        /// <summary>
        /// A null Day stays null. A null in a non-nullable column becomes 0, since
        /// Convert.ToInt32(null) returns 0, and a value outside the int range throws
        /// OverflowException.
        /// </summary>
        public static SourceDbStatisticsGroup Map(object[] values) => new SourceDbStatisticsGroup
        {
            Id = Convert.ToInt32(values[0]),
            Name = (string)values[1],
            GroupType = Convert.ToInt32(values[2]),
            IntervalType = Convert.ToInt32(values[3]),
            Day = values[4] == null ? (int?)null : Convert.ToInt32(values[4]),
            SignificantDayOffset = Convert.ToInt32(values[5])
        };
    }

    public class SourceDbStatistics
    {
        public int Id { get; set; }
        public int StatisticsGroupId { get; set; }
        public int TimelineId { get; set; }
        public string Name { get; set; }
        public int StatisticsType { get; set; }
        public string Configuration { get; set; }
        /// <summary>
        /// Convert.ToBoolean turns any nonzero number into true, so a stored 3 reads as true and 0
        /// as false.
        /// </summary>
        public bool Position { get; set; }

        public static SourceDbStatistics Map(object[] values) => new SourceDbStatistics
        {
            Id = Convert.ToInt32(values[0]),
            StatisticsGroupId = Convert.ToInt32(values[1]),
            TimelineId = Convert.ToInt32(values[2]),
            Name = (string)values[3],
            StatisticsType = Convert.ToInt32(values[4]),
            Configuration = (string)values[5],
            Position = Convert.ToBoolean(values[6])
        };
    }

    public class SourceDbTopStatistics
    {
        public int StatisticsId { get; set; }
        public int? FolderId { get; set; }
        public int Count { get; set; }
        public int MinimumDuration { get; set; }

        /// <summary>
        /// Expects StatisticsId, FolderId, Count and MinimumDuration in that order; only FolderId
        /// keeps a null.
        /// </summary>
        public static SourceDbTopStatistics Map(object[] values) => new SourceDbTopStatistics
        {
            StatisticsId = Convert.ToInt32(values[0]),
            FolderId = values[1] == null ? (int?)null : Convert.ToInt32(values[1]),
            Count = Convert.ToInt32(values[2]),
            MinimumDuration = Convert.ToInt32(values[3])
        };
    }

    public class SourceDbGroupStatistics
    {
        public int StatisticsId { get; set; }
        public string GroupingType { get; set; }

        /// <summary>
        /// Map leaves Key null and Count zero.
        /// </summary>
        public string Key { get; set; }
        public long Count { get; set; }

        public static SourceDbGroupStatistics Map(object[] values) => new SourceDbGroupStatistics
        {
            StatisticsId = Convert.ToInt32(values[0]),
            GroupingType = (string)values[1]
        };
    }

    public class SourceDbGroupStatisticsGroup
    {
        public int StatisticsId { get; set; }
        public int? GroupId { get; set; }
        public int? FolderId { get; set; }

        /// <summary>
        /// Map leaves Group null.
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// GroupId and FolderId each stay null when their column is null, so a row may name a
        /// folder without a group, or neither.
        /// </summary>
        public static SourceDbGroupStatisticsGroup Map(object[] values) => new SourceDbGroupStatisticsGroup
        {
            StatisticsId = Convert.ToInt32(values[0]),
            GroupId = values[1] == null ? (int?)null : Convert.ToInt32(values[1]),
            FolderId = values[2] == null ? (int?)null : Convert.ToInt32(values[2])
        };
    }
}
