/*
 * Wraps a DocumentDatabase for storing tag source instance documents. The constructor registers
 * the document mapping before any save. TagSourceInstanceId is the id and the lower-cased Name is
 * the key. Timestamp is the change time and UpdatedUtcTime the update time. A Metadata callback
 * rebuilds the document using the store's id, updated time and timestamp.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class TagSourceInstanceDatabase
    {
        readonly DocumentDatabase documentDatabase;

        public TagSourceInstanceDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            // Because the key is passed through ToLower, names that differ only in letter case
            // produce the same key.
            documentDatabase.Configure<TagSourceInstanceDocument>(x => x
                .Id(y => y.TagSourceInstanceId, true)
                .Key(y => y.Name, y => y.ToLower())
                .ChangeTime(y => y.Timestamp)
                .UpdatedTime(y => y.UpdatedUtcTime, false)
                .Metadata((y, z) => new TagSourceInstanceDocument(z.Id, y.ServiceProviderId, y.Name, y.StartingTags, y.IsApprovedTagSource, y.Settings, z.UpdatedTime, z.Timestamp))
            );
        }

        /// <summary>
        /// Creates the document through the mapping set up in the constructor and returns the
        /// document the store gives back.
        /// </summary>
        public async Task<TagSourceInstanceDocument> SaveAsync(TagSourceInstanceDocument tagSourceInstance, CancellationToken cancellationToken)
        {
            return await documentDatabase.CreateAsync(tagSourceInstance, cancellationToken).ConfigureAwait(false);
        }
    }
}
