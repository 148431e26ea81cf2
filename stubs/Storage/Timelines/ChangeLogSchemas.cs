// Stand-in for the outside storage library's change-log schemas (Shared.Storage.Timelines.ChangeLogs.Schema).
using System.Collections.Generic;

namespace Shared.Storage.Timelines.ChangeLogs.Schema
{
    public class EntitySchema
    {
        public EntitySchema(string keyField)
        {
            KeyField = keyField;
        }

        /// <summary>The value field that identifies the entity within its change log; null when it has none.</summary>
        public string KeyField { get; }
    }

    /// <summary>
    /// What a change log holds: folders and groups keyed by their "Key" value, group lists by their
    /// "GroupIds", activities without a key. Timeline.Key is the type of timeline the schema serves.
    /// </summary>
    public class ChangeLogSchema
    {
        public ChangeLogSchema(string name, string changeLogName, string timelineKey)
        {
            Name = name;
            ChangeLogName = changeLogName;
            Timeline = new TimelineType(timelineKey);
        }

        public string Name { get; }

        public string ChangeLogName { get; }

        public TimelineType Timeline { get; }

        public IReadOnlyDictionary<string, EntitySchema> Entities { get; } = new Dictionary<string, EntitySchema>
        {
            { EntityTypes.Folder, new EntitySchema("Key") },
            { EntityTypes.Group, new EntitySchema("Key") },
            { EntityTypes.GroupList, new EntitySchema("GroupIds") },
            { EntityTypes.Activity, new EntitySchema(null) },
        };

        /// <summary>The change log that this schema describes, before any change is written to it.</summary>
        public ChangeLog GetChangeLog() => new ChangeLog(ChangeLogName, Name);
    }

    public static class ChangeLogSchemas
    {
        public static ChangeLogSchema Application { get; } = new ChangeLogSchema("Applications", "ApplicationsChangeLog", "Applications");

        public static ChangeLogSchema Document { get; } = new ChangeLogSchema("Documents", "DocumentsChangeLog", "Documents");

        public static ChangeLogSchema ComputerUsage { get; } = new ChangeLogSchema("ComputerUsage", "ComputerUsageChangeLog", "ComputerUsage");

        public static IEnumerable<ChangeLogSchema> All { get; } = new[] { Application, Document, ComputerUsage };
    }
}
