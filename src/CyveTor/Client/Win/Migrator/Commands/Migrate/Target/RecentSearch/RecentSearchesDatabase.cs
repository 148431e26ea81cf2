/*
 * The constructor registers RecentSearches with the document database, so that configuration is in
 * place before UpdateRecentSearchesAsync passes a RecentSearches object to CreateAsync.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch
{
    /// <summary>
    /// Writes the migrated recent searches into the document database.
    /// </summary>
    public class RecentSearchesDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public RecentSearchesDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            _documentDatabase.Configure<RecentSearches>(DocumentConfiguration.Create<RecentSearches>());
        }

        public async Task UpdateRecentSearchesAsync(RecentSearches recentSearches, CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) lets the rest of the method run without returning to the
            // caller's synchronization context.
            await _documentDatabase.CreateAsync(recentSearches, cancellationToken).ConfigureAwait(false);
        }
    }
}
