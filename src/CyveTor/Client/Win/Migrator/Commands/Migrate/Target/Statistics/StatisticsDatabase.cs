/*
 * Saves statistics groups as documents in a document database. The constructor registers how a
 * StatisticsGroupDto maps to a document: its id, a lookup key taken from the group name, its
 * update and change times, and a callback that copies stored metadata back into the group.
 * SaveAsync then creates or updates depending on whether the group has an id yet.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public StatisticsDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;

            // The registration runs in the constructor, so it is in place before any SaveAsync
            // call on this instance.
            this.documentDatabase.Configure<StatisticsGroupDto>(DocumentConfiguration.Create<StatisticsGroupDto>()
                .Name("StatisticsGroup")
                .Id(x => x.StatisticsGroupId, false)
                .Key(SelectGroupKey, NormalizeKey)
                .UpdatedTime(x => x.UpdatedUtcTime, false)
                .ChangeTime(x => x.Timestamp)
                .Metadata(ApplyMetadata));
        }

        public async Task<StatisticsGroupDto> SaveAsync(
            StatisticsGroupDto statisticsGroup,
            CancellationToken cancellationToken)
        {
            // Zero means the group has not been stored yet: the id-less StatisticsGroupDto
            // constructor leaves the id at its default of zero.
            if (statisticsGroup.StatisticsGroupId == 0)
            {
                return await this.documentDatabase.CreateAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                return await this.documentDatabase.UpdateAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
            }
        }

        private static string SelectGroupKey(StatisticsGroupDto statisticsGroup)
        {
            return statisticsGroup.Name;
        }

        /// <summary>
        /// Makes keys match regardless of case and outer spaces, so "  Sales " and "sales" both
        /// become "sales"; the key must not be null, since Trim is called on it.
        /// </summary>
        private static string NormalizeKey(string key)
        {
            return key.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// The DTO is immutable, so stored id, timestamp and update time are applied by building a
        /// copy through SetMetadata, with the id converted to int.
        /// </summary>
        private static StatisticsGroupDto ApplyMetadata(StatisticsGroupDto statisticsGroup, DocumentMetadata metadata)
        {
            return statisticsGroup.SetMetadata(
                Convert.ToInt32(metadata.Id),
                metadata.Timestamp,
                metadata.UpdatedTime);
        }
    }
}
