// Stand-in for the outside storage library's change logs (Shared.Storage.Timelines.ChangeLogs), stored as documents in the target file.
using Shared.Storage.Timelines.ChangeLogs;

namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>
    /// A change log: its document id, its name (also the name of its table and of its counter), its
    /// schema, the sequence range of its changes and the last source activity it holds.
    /// </summary>
    public class ChangeLog
    {
        public ChangeLog(string name, string schemaName)
        {
            Name = name;
            SchemaName = schemaName;
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public string SchemaName { get; set; }

        public RandomSequence FirstSequence { get; set; }

        public RandomSequence LastSequence { get; set; }

        public RandomSequence NextSequence { get; set; }

        public int LastSourceActivityId { get; set; }

        public ChangeLog WithSequenceRange(RandomSequence first, RandomSequence last, RandomSequence next)
        {
            var copy = (ChangeLog)MemberwiseClone();
            copy.FirstSequence = first;
            copy.LastSequence = last;
            copy.NextSequence = next;
            return copy;
        }

        public ChangeLog WithLastSourceActivityId(int lastSourceActivityId)
        {
            var copy = (ChangeLog)MemberwiseClone();
            copy.LastSourceActivityId = lastSourceActivityId;
            return copy;
        }
    }
}

namespace Shared.Storage.Databases.Sql.Timelines
{
    /// <summary>A change log with the table that holds its change rows.</summary>
    public class SqlChangeLog
    {
        public SqlChangeLog(ChangeLog changeLog, string table)
        {
            ChangeLog = changeLog;
            Table = table;
        }

        public ChangeLog ChangeLog { get; }

        public string Table { get; }
    }
}

namespace Shared.Storage.Databases.Sql.Timelines.Dto
{
    /// <summary>The stored document of a change log; its key is the change log's name.</summary>
    public class ChangeLogDto
    {
        public ChangeLog ChangeLog { get; set; }

        public string Table { get; set; }
    }
}
