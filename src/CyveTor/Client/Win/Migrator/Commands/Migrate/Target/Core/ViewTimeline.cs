/*
 * Holds one view timeline record as plain settable properties with no logic of its own, including
 * a key, source address, schema name and property bag.
 */
using System;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public class ViewTimeline
    {
        public int TimelineId { get; set; }

        /// <summary>
        /// ServerTimelineHelper compares a view timeline's TimelineKey against a new key and
        /// rejects the timeline when they match.
        /// </summary>
        public string TimelineKey { get; set; }

        public string SchemaName { get; set; }

        public string BaseSchemaName { get; set; }

        public string DisplayName { get; set; }

        public int DisplayOrder { get; set; }

        public string SourceType { get; set; }

        public string SourceAddress { get; set; }

        public int UpdateInterval { get; set; }

        public string Timestamp { get; set; }

        public DateTime UpdatedUtcTime { get; set; }

        public Dictionary<string, object> Properties { get; set; }
    }
}
