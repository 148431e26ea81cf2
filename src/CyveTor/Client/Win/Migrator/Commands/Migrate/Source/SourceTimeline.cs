#nullable enable

using System.Linq;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Immutable record of one timeline as read from the source store; SourceAddress and TextData
    /// may be null, all other references are expected to be set by the caller.
    /// </summary>
    public class SourceTimeline
    {
        private readonly int _timelineId;
        private readonly string _typeName;
        private readonly string _displayName;
        private readonly int _displayOrder;
        private readonly string _genericTypeName;
        private readonly string _sourceTypeName;
        private readonly string? _sourceAddress;
        private readonly int _updateInterval;
        private readonly string? _textData;

        public int Id => _timelineId;

        public string Key => _typeName;

        public string Name => _displayName;

        public int DisplayOrder => _displayOrder;

        public string SchemaName => _genericTypeName;

        public string SourceType => _sourceTypeName;

        public string? SourceAddress => _sourceAddress;

        public int UpdateInterval => _updateInterval;

        public string? TextData => _textData;

        public SourceTimeline(int timelineId, string typeName, string displayName, int displayOrder, string genericTypeName, string sourceTypeName, string? sourceAddress, int updateInterval, string? textData)
        {
            _timelineId = timelineId;
            _typeName = typeName;
            _displayName = displayName;
            _displayOrder = displayOrder;
            _genericTypeName = genericTypeName;
            _sourceTypeName = sourceTypeName;
            _sourceAddress = sourceAddress;
            _updateInterval = updateInterval;
            _textData = textData;
        }

        /// <summary>
        /// The shape of the reader that sees a timeline by its names and view options; only the names
        /// carry over, the name as the timeline's type and schema, the full name as its display name.
        /// </summary>
        public SourceTimeline(string timelineName, string timelineFullName, bool isDefaultTimeline, bool? showTimelineTree, bool? showTimesInLocalTimeZone, bool windowTitles, bool isArchived, TimelineFavoriteType favoriteType, bool isDeleted)
            : this(0, timelineName, timelineFullName, 0, timelineName, timelineName, null, 0, null)
        {
        }

        /// <summary>
        /// The change log name of the schema that serves this type of timeline; a timeline no schema
        /// serves (a plugin's) has a change log named after its own schema.
        /// </summary>
        public string ChangeLog => ChangeLogSchemas.All.FirstOrDefault(x => x.Timeline.Key == Key)?.ChangeLogName ?? SchemaName;

        /// <summary>
        /// The serialized change log of the schema that serves this type of timeline; null when no
        /// schema serves it.
        /// </summary>
        public string? Timeline => ChangeLogSchemas.All.FirstOrDefault(x => x.Timeline.Key == Key)?.GetChangeLog().SerializeToJsonString();

        /// <summary>
        /// Builds a timeline from a row of Id, TypeName, DisplayName, DisplayOrder, GenericTypeName,
        /// SourceTypeName, SourceAddress, UpdateInterval and TextData. A plugin's classic timeline
        /// is built as the class its generic type names, so that its plugin helper can read it.
        /// </summary>
        public static SourceTimeline Map(object[] row)
        {
            var id = (int)row[0];
            var typeName = (string)row[1];
            var displayName = (string)row[2];
            var displayOrder = (int)row[3];
            var genericTypeName = (string)row[4];
            var sourceTypeName = (string)row[5];
            var sourceAddress = (string)row[6];
            var updateInterval = (int)row[7];
            var textData = (string)row[8];
            switch (genericTypeName)
            {
                case "ClassicTimeline":
                    return new SourceClassicTimeline(id, typeName, displayName, displayOrder, genericTypeName, sourceTypeName, sourceAddress, updateInterval, textData);
                case "ClassicTimelineAndTag":
                    return new SourceClassicTimelineAndTag(id, typeName, displayName, displayOrder, genericTypeName, sourceTypeName, sourceAddress, updateInterval, textData);
            }
            return new SourceTimeline(id, typeName, displayName, displayOrder, genericTypeName, sourceTypeName, sourceAddress, updateInterval, textData);
        }
    }
}
