/*
 * Immutable record of one tracked activity read from the source database, built either directly or
 * from a raw query row by Map.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceActivity
    {
        private readonly int _activityId;
        private readonly string _displayName;
        private readonly int? _groupId;
        private readonly int? _groupListId;
        private readonly DateTimeOffset _startTime;
        private readonly DateTimeOffset _endTime;
        private readonly string _textData;

        public int Id => _activityId;

        public string DisplayName => _displayName;

        public int? SourceGroupId => _groupId;

        public int? SourceGroupListId => _groupListId;

        public DateTimeOffset StartTime => _startTime;

        public DateTimeOffset EndTime => _endTime;

        public string TextData => _textData;

        /// <summary>
        /// Values are stored as given; nothing here checks that StartTime precedes EndTime or that
        /// the group ids exist.
        /// </summary>
        public SourceActivity( int activityId, string displayName, int? groupId, int? groupListId, DateTimeOffset startTime, DateTimeOffset endTime, string textData )
        {
            _activityId = activityId;
            _displayName = displayName;
            _groupId = groupId;
            _groupListId = groupListId;
            _startTime = startTime;
            _endTime = endTime;
            _textData = textData;
        }

        /// <summary>
        /// Builds an activity from a row of the activities query: id, name, start, stop, group id,
        /// group list id and text data, in that order.
        /// </summary>
        public static SourceActivity Map(object[] row)
        {
            // Columns are not read in index order: 4 and 5 are the nullable group ids, 2 and 3 the
            // times. The casts unbox directly, so a null cell gives a null group id, but DBNull or
            // a value of another type throws InvalidCastException. Both times get a zero offset,
            // so stored DateTimes are taken as UTC.
            return new SourceActivity((int)row[0], (string)row[1], (int?)row[4], (int?)row[5],
                new DateTimeOffset((DateTime)row[2], TimeSpan.Zero), new DateTimeOffset((DateTime)row[3], TimeSpan.Zero), (string)row[6]);
        }
    }
}
