// Stand-in for the outside storage library's changes (Shared.Storage, Shared.Storage.Timelines.ChangeLogs): the entries of a change log.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Shared.Storage
{
    /// <summary>The position of a change in its change log; the first is 1.</summary>
    public sealed class RandomSequence
    {
        public RandomSequence(int value)
        {
            Value = value;
        }

        public int Value { get; }
    }

    public static class RandomSequences
    {
        public static RandomSequence Next(RandomSequence previous) => new RandomSequence(previous == null ? 1 : previous.Value + 1);
    }

    public static class EntityTypes
    {
        public const string Folder = "Folder";
        public const string Group = "Group";
        public const string GroupList = "GroupList";
        public const string Activity = "Activity";
    }
}

namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>The field values of one entity, by field name.</summary>
    public class EntityValues : Dictionary<string, object>
    {
        /// <summary>Null when the field is missing; a value read back from JSON is converted to T.</summary>
        public T GetValue<T>(string name)
        {
            if (!TryGetValue(name, out var value) || value == null)
                return default(T);
            return value is T typed ? typed : JToken.FromObject(value).ToObject<T>();
        }
    }

    /// <summary>
    /// Defines or changes one entity of a change log. Item is the entity item (folder, group, group
    /// list) that the change defines, and null for an activity.
    /// </summary>
    public class Change
    {
        public Change(RandomSequence randomSequence, string entityType, int entityId, EntityValues values, object item = null)
        {
            RandomSequence = randomSequence;
            EntityType = entityType;
            EntityId = entityId;
            Values = values;
            Item = item;
        }

        public int Id => RandomSequence.Value;

        public RandomSequence RandomSequence { get; }

        public string EntityType { get; }

        public int EntityId { get; }

        public EntityValues Values { get; }

        public object Item { get; }
    }
}
