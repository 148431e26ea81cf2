/*
 * An immutable group of statistics as stored by StatisticsDatabase. A new group is built without
 * storage metadata, so its id is zero, its timestamp null and its update time the DateTime
 * default. Changes never alter an instance; they return copies instead. Update replaces the
 * content and keeps id, timestamp and update time. SetMetadata does the reverse, and the database
 * applies it after a save.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupDto
    {
        /// <summary>
        /// Stays zero until the database assigns an id; SaveAsync uses zero to choose create over
        /// update.
        /// </summary>
        private readonly int statisticsGroupId;
        private readonly string name;
        private readonly int displayOrder;
        private readonly int statisticsGroupType;
        private readonly int? chartType;
        private readonly int? groupBy;
        /// <summary>
        /// The database configuration uses this as the document's change time.
        /// </summary>
        private readonly string timestamp;
        private readonly DateTime updatedUtcTime;
        private readonly IReadOnlyList<StatisticsDto> statistics;

        public int StatisticsGroupId => this.statisticsGroupId;
        public string Name => this.name;
        public int DisplayOrder => this.displayOrder;
        public int StatisticsGroupType => this.statisticsGroupType;
        public int? ChartType => this.chartType;
        public int? GroupBy => this.groupBy;
        public string Timestamp => this.timestamp;
        public DateTime UpdatedUtcTime => this.updatedUtcTime;
        public IReadOnlyList<StatisticsDto> Statistics => this.statistics;

        /// <summary>
        /// Used for groups that have not been saved yet; id, timestamp and update time keep their
        /// default values.
        /// </summary>
        public StatisticsGroupDto(
            string name,
            int statisticsGroupType,
            int displayOrder,
            int? chartType,
            int? groupBy,
            IReadOnlyList<StatisticsDto> statistics)
        {
            this.name = name;
            this.displayOrder = displayOrder;
            this.statisticsGroupType = statisticsGroupType;
            this.chartType = chartType;
            this.groupBy = groupBy;
            this.statistics = statistics;
        }

        /// <summary>
        /// Takes every field, for Newtonsoft.Json and for the copy methods below; note that the
        /// type comes before the display order.
        /// </summary>
        [JsonConstructor]
        public StatisticsGroupDto(
            int statisticsGroupId, 
            string name,
            int statisticsGroupType,
            int displayOrder,
            int? chartType,
            int? groupBy,
            string timestamp,
            DateTime updatedUtcTime,
            IReadOnlyList<StatisticsDto> statistics)
        {
            this.statisticsGroupId = statisticsGroupId;
            this.name = name;
            this.displayOrder = displayOrder;
            this.statisticsGroupType = statisticsGroupType;
            this.chartType = chartType;
            this.groupBy = groupBy;
            this.timestamp = timestamp;
            this.updatedUtcTime = updatedUtcTime;
            this.statistics = statistics;
        }

        /// <summary>
        /// Keeps the id, so saving the result goes through UpdateAsync rather than creating a
        /// second document.
        /// </summary>
        public StatisticsGroupDto Update(
            string name,
            int statisticsGroupType,
            int displayOrder,
            int? chartType,
            int? groupBy,
            IReadOnlyList<StatisticsDto> statistics)
        {
            return new StatisticsGroupDto(
                this.statisticsGroupId,
                name,
                statisticsGroupType,
                displayOrder,
                chartType,
                groupBy,
                this.timestamp,
                this.updatedUtcTime,
                statistics);
        }

        /// <summary>
        /// Keeps all content and replaces only the storage values, so saved content is not lost.
        /// </summary>
        public StatisticsGroupDto SetMetadata(
            int statisticsGroupId,
            string timestamp, 
            DateTime updatedUtcTime)
        {
            return new StatisticsGroupDto(
                statisticsGroupId,
                this.name,
                this.statisticsGroupType,
                this.displayOrder,
                this.chartType,
                this.groupBy,
                timestamp,
                updatedUtcTime,
                this.statistics);
        }
    }
}
