#nullable enable

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// A plugin's timeline whose text data holds the plugin's settings.
    /// </summary>
    public class SourceClassicTimeline : SourceTimeline
    {
        public SourceClassicTimeline(int timelineId, string typeName, string displayName, int displayOrder, string genericTypeName, string sourceTypeName, string? sourceAddress, int updateInterval, string? textData)
            : base(timelineId, typeName, displayName, displayOrder, genericTypeName, sourceTypeName, sourceAddress, updateInterval, textData)
        {
        }
    }

    /// <summary>
    /// A plugin's timeline that also tags what it records; its text data holds the plugin's settings.
    /// </summary>
    public class SourceClassicTimelineAndTag : SourceTimeline
    {
        public SourceClassicTimelineAndTag(int timelineId, string typeName, string displayName, int displayOrder, string genericTypeName, string sourceTypeName, string? sourceAddress, int updateInterval, string? textData)
            : base(timelineId, typeName, displayName, displayOrder, genericTypeName, sourceTypeName, sourceAddress, updateInterval, textData)
        {
        }
    }
}
