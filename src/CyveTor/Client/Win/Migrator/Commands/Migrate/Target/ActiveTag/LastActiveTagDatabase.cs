/*
 * Writes migrated last-active-tag state into a document database. The constructor registers a
 * configuration for each of the four document types this class writes. Each Update method then
 * passes one document to CreateAsync and awaits it with ConfigureAwait(false), so the code after
 * the await does not resume on the caller's captured context.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastActiveTagDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public LastActiveTagDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;

            // These registrations run once per instance, before any write, so every Update method
            // can be called right after construction.
            _documentDatabase.Configure<LastActiveTagController>(DocumentConfiguration.Create<LastActiveTagController>());
            _documentDatabase.Configure<LastPomodoroTag>(DocumentConfiguration.Create<LastPomodoroTag>());
            _documentDatabase.Configure<LastStopwatchTag>(DocumentConfiguration.Create<LastStopwatchTag>());
            _documentDatabase.Configure<LastTimerDurations>(DocumentConfiguration.Create<LastTimerDurations>());
        }

        public async Task UpdateLastActiveTagControllerAsync(LastActiveTagController lastActiveTagController, CancellationToken cancellationToken)
        {
            // Despite the Update name, this calls CreateAsync. The other three methods follow the
            // same pattern for their own document types.
            await _documentDatabase.CreateAsync(lastActiveTagController, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastPomodoroTagAsync(LastPomodoroTag lastPomodoroTag, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastPomodoroTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastStopwatchTagAsync(LastStopwatchTag lastStopwatchTag, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastStopwatchTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastTimerDurationsAsync(LastTimerDurations lastTimerDurations, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastTimerDurations, cancellationToken).ConfigureAwait(false);
        }
    }
}
