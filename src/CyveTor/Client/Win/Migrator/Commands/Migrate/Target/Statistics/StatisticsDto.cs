/*
 * An immutable definition of one statistic, in one of two shapes. A group statistic carries a key,
 * group keys, folder keys, an operator and a visibility flag. A top statistic carries a top count,
 * a top type and a single folder key. Each factory method fills the other shape's fields with
 * null. The JSON constructor takes every field, so Newtonsoft.Json can rebuild either shape from
 * stored data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsDto
    {
        private readonly string key;
        private readonly string name;
        private readonly int color;
        private readonly string schemaName;
        private readonly string statisticsType;
        /// <summary>
        /// Set only by top statistics; group statistics leave both top values null.
        /// </summary>
        private readonly int? topCount;
        private readonly int? topType;
        /// <summary>
        /// The array passed in is kept by reference, not copied, so later changes to that array
        /// show through this list.
        /// </summary>
        private readonly IReadOnlyList<StatisticsGroupKeyDto> groupKeys;
        private readonly IReadOnlyList<string> folderKeys;
        private readonly string folderKey;
        /// <summary>
        /// The @ prefix is needed because operator is a C# keyword.
        /// </summary>
        private readonly string @operator;
        /// <summary>
        /// Nullable because group statistics always set it, while top statistics leave it null.
        /// </summary>
        private readonly bool? isVisible;

        public string Key => this.key;
        public string Name => this.name;
        public int Color => this.color;
        public string SchemaName => this.schemaName;
        public string StatisticsType => this.statisticsType;
        public int? TopCount => this.topCount;
        public int? TopType => this.topType;
        public IReadOnlyList<StatisticsGroupKeyDto> GroupKeys => this.groupKeys;
        public IReadOnlyList<string> FolderKeys => this.folderKeys;
        public string FolderKey => this.folderKey;
        public string Operator => this.@operator;
        public bool? IsVisible => this.isVisible;

        public static StatisticsDto CreateGroupStatisticsDto(
            string key,
            string name,
            int color,
            string schemaName,
            string statisticsType,
            StatisticsGroupKeyDto[] groupKeys,
            string[] folderKeys,
            string @operator,
            bool isVisible)
        {
            // The top-only values (count, type and the single folder key) are passed as null.
            return new StatisticsDto(key, name, color, schemaName, statisticsType, null, null, groupKeys, folderKeys, null, @operator, isVisible);
        }

        public static StatisticsDto CreateTopStatisticsDto(
            string name,
            int color,
            string schemaName,
            string statisticsType,
            int topCount,
            int topType,
            string folderKey)
        {
            // Top statistics get no key, group keys, folder keys, operator or visibility; all are
            // null.
            return new StatisticsDto(null, name, color, schemaName, statisticsType, topCount, topType, null, null, folderKey, null, null);
        }

        /// <summary>
        /// Newtonsoft.Json calls this constructor during deserialization, matching JSON property
        /// names to parameter names, which lets the fields stay readonly.
        /// </summary>
        [JsonConstructor]
        public StatisticsDto(
            string key,
            string name,
            int color,
            string schemaName,
            string statisticsType,
            int? topCount,
            int? topType,
            StatisticsGroupKeyDto[] groupKeys,
            string[] folderKeys,
            string folderKey,
            string @operator,
            bool? isVisible)
        {
            this.key = key;
            this.name = name;
            this.color = color;
            this.schemaName = schemaName;
            this.statisticsType = statisticsType;
            this.topCount = topCount;
            this.topType = topType;
            this.groupKeys = groupKeys;
            this.folderKeys = folderKeys;
            this.folderKey = folderKey;
            this.@operator = @operator;
            this.isVisible = isVisible;
        }
    }
}
