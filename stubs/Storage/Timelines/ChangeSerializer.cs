// Stand-in for the outside storage library's change serialization (Shared.Storage.Timelines.ChangeLogs, Shared.Storage.Serialization.Dtos): a batch of changes as UTF-8 JSON.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Shared.Storage.Serialization.Dtos;

namespace Shared.Storage.Serialization.Dtos
{
    public class ChangeDto
    {
        public int Sequence { get; set; }

        public string EntityType { get; set; }

        public int EntityId { get; set; }

        public Dictionary<string, object> Values { get; set; }

        public static ChangeDto CreateFrom(Shared.Storage.Timelines.ChangeLogs.Change change) => new ChangeDto
        {
            Sequence = change.RandomSequence.Value,
            EntityType = change.EntityType,
            EntityId = change.EntityId,
            Values = change.Values,
        };
    }
}

namespace Shared.Storage.Timelines.ChangeLogs
{
    public static class ChangeSerializer
    {
        public static byte[] Serialize(IEnumerable<Change> changes) => Serialize(changes.Select(ChangeDto.CreateFrom).ToArray());

        public static byte[] Serialize(ChangeDto[] changes) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(changes));

        public static ChangeDto[] Deserialize(byte[] content) => JsonConvert.DeserializeObject<ChangeDto[]>(Encoding.UTF8.GetString(content));
    }
}

namespace Shared.Storage.Timelines
{
    public class Pair<T1, T2>
    {
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; }

        public T2 Second { get; }
    }

    public class Triple<T1, T2, T3> : Pair<T1, T2>
    {
        public Triple(T1 first, T2 second, T3 third)
            : base(first, second)
        {
            Third = third;
        }

        public T3 Third { get; }
    }
}
