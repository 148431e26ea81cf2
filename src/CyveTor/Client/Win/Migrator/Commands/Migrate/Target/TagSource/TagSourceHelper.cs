/*
 * Converts tag source instances read through a SourceDatabaseReader into target documents, and
 * builds cache documents for them. CreateTagSourceInstanceDocuments reads each source instance and
 * passes it through a per-provider migration step. It drops any instance that migration returns as
 * null, and pairs each remaining instance's Id with a new TagSourceInstanceDocument.
 * CreateTagSourceInstanceCacheDocuments takes a map from source instance ids to target ids. It
 * turns each matching cached tag list into a TagCombinationListDto keyed by the target id.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.ServerTags;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public static class TagSourceHelper
    {
        public static Tuple<int, TagSourceInstanceDocument>[] CreateTagSourceInstanceDocuments(
            SourceDatabaseReader sourceDatabaseReader,
            MigrationInfo migrationInfo,
            CancellationToken cancellationToken)
        {
            // The chain is lazy, so reading, per-provider migration and conversion all run inside
            // ToArray, and the cancellation token is consumed there.
            return sourceDatabaseReader.ReadTagSourceInstanceDocuments(cancellationToken)
                .MigrateTagSourceInstanceDocuments(sourceDatabaseReader, migrationInfo, cancellationToken)
                .Select(x => new Tuple<int, TagSourceInstanceDocument>(x.Id, CreateTagSourceInstanceDocument(x)))
                .ToArray();
        }

        public static TagCombinationListDto[] CreateTagSourceInstanceCacheDocuments(
            SourceDatabaseReader sourceDatabaseReader,
            Dictionary<int, int> migratedTagSourceInstanceIdMap,
            CancellationToken cancellationToken)
        {
            // The cached documents are materialised once, so every map entry searches the same
            // array rather than enumerating the reader's sequence again.
            var cachedDocuments = sourceDatabaseReader.ReadTagSourceInstanceCacheDocuments(cancellationToken)
                .ToArray();

            // Each map entry's Key is matched against TagSourceInstanceId, and its Value becomes
            // the new list id. If several cached documents share an id, the first one wins. A key
            // with no cache yields null and is filtered out. For example, map {5→12} with a cache
            // for instance 5 gives one list whose TagCombinationListId is 12.
            return migratedTagSourceInstanceIdMap
                .Select(map => CreateTagSourceInstanceCacheDocument(
                    cachedDocuments.FirstOrDefault(x => x.TagSourceInstanceId == map.Key),
                    map.Value))
                .Where(x => x != null)
                .ToArray();
        }

        private static IEnumerable<SourceTagSourceInstanceDocument> MigrateTagSourceInstanceDocuments(
            this IEnumerable<SourceTagSourceInstanceDocument> tagSourceInstanceDocuments, 
            SourceDatabaseReader sourceDatabaseReader,
            MigrationInfo migrationInfo,
            CancellationToken cancellationToken)
        {
            foreach (var tagSourceInstanceDocument in tagSourceInstanceDocuments)
            {
                SourceTagSourceInstanceDocument migratedDocument;

                // Dispatch on the provider id: two specific ids get their own migration helper,
                // and every other provider passes through unchanged.
                if (tagSourceInstanceDocument.TagSourceProvider == "9RO5T")
                {
                    migratedDocument = ServerTagsHelper.MigrateDocument(tagSourceInstanceDocument, migrationInfo);
                }
                else if (tagSourceInstanceDocument.TagSourceProvider == "9RO5T\"")
                {
                    migratedDocument = FreshBooksHelper.MigrateDocument(
                        tagSourceInstanceDocument,
                        sourceDatabaseReader,
                        cancellationToken);
                }
                else
                {
                    migratedDocument = tagSourceInstanceDocument;
                }

                // A null from a helper means the instance is not migrated; skipping it here keeps
                // it out of the output array and its id pairing.
                if (migratedDocument == null)
                {
                    continue;
                }

                yield return migratedDocument;
            }
        }

        private static TagSourceInstanceDocument CreateTagSourceInstanceDocument(SourceTagSourceInstanceDocument sourceTagSourceInstanceDocument)
        {
            // The provider, visibility, deletion flag and icon hash are copied directly.
            // DocumentData is parsed as JSON into an ExpandoObject for Settings, with null data
            // replaced by an empty string before parsing.
            var tagSourceInstanceDocument = new TagSourceInstanceDocument
            {
                ServiceProviderId = sourceTagSourceInstanceDocument.TagSourceProvider,
                IsVisible = sourceTagSourceInstanceDocument.IsVisible,
                IsDeleted = sourceTagSourceInstanceDocument.IsDeleted,
                IconHash = sourceTagSourceInstanceDocument.IconHash,
                Settings = JsonConvert.DeserializeObject<ExpandoObject>(
                    sourceTagSourceInstanceDocument.DocumentData 
                    ?? string.Empty)
            };

            return tagSourceInstanceDocument;
        }

        private static TagCombinationListDto CreateTagSourceInstanceCacheDocument(SourceTagSourceInstanceCacheDocument sourceTagSourceInstanceCacheDocument, int id)
        {
            // A missing cache for a mapped instance is signalled by null, which the caller filters
            // out.
            if (sourceTagSourceInstanceCacheDocument == null)
            {
                return null;
            }

            // Each cached tag item becomes one TagCombinationDto built from its brush and name,
            // kept in source order.
            return new TagCombinationListDto
            {
                TagCombinationListId = id,
                TagCombinations = sourceTagSourceInstanceCacheDocument.TagItems
                    .Select(x => new TagCombinationDto(x.TagBrush, x.TagName))
                    .ToArray(),
                CreatedUtc = sourceTagSourceInstanceCacheDocument.TimeCreatedUtc
            };
        }
    }
}
