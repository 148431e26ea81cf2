/*
 * Defines the data objects for tag combination lists and a store that registers how those lists
 * are kept in a document database and then saves them. The constructor registers the collection
 * name, id, hashed key, change time and a metadata callback once. Every later
 * SaveTagCombinationListAsync call depends on that registration. When the metadata callback runs,
 * it fills the numeric id and the cache timestamp from stored metadata rather than from the
 * document body.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class ServerTagSourceSettings
    {
        private string serverId;

        public string ServerId
        {
            get => serverId;
            set => serverId = value;
        }

        public ServerTagSourceSettings(string serverId)
        {
            ServerId = serverId;
        }
    }

    public class TagCombinationListDto
    {
        private int tagCombinationListId;
        private string timestamp;
        /// <summary>
        /// Set from the stored metadata's timestamp, not from Timestamp, so the two values can
        /// differ.
        /// </summary>
        private string cacheTimestamp;
        private TagCombinationDto[] tagCombinations;
        private DateTime createdUtc;

        public int TagCombinationListId
        {
            get => tagCombinationListId;
            set => tagCombinationListId = value;
        }

        public string Timestamp
        {
            get => timestamp;
            set => timestamp = value;
        }

        public string CacheTimestamp
        {
            get => cacheTimestamp;
            set => cacheTimestamp = value;
        }

        public TagCombinationDto[] TagCombinations
        {
            get => tagCombinations;
            set => tagCombinations = value;
        }

        public DateTime CreatedUtc
        {
            get => createdUtc;
            set => createdUtc = value;
        }
    }

    public class TagCombinationDto
    {
        /// <summary>
        /// Holds the array reference the caller passed in, and the getter returns that same array,
        /// so its elements can still change even though the field is readonly.
        /// </summary>
        private readonly string[] tags;
        private readonly string notes;

        public string[] Tags
        {
            get => tags;
        }
        
        public string Notes
        {
            get => notes;
        }

        public TagCombinationDto(string[] tags, string notes)
        {
            this.tags = tags;
            this.notes = notes;
        }
    }

    public class TagCombinationListDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public TagCombinationListDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;

            // Timestamp serves as both the key and the change time, so one string both identifies
            // and dates a list; ComputeHash is applied to the key string.
            var configuration = DocumentConfiguration.Create<TagCombinationListDto>()
                .Name("TagCombinationLists")
                .Id(o => o.TagCombinationListId, false)
                .Key(o => o.Timestamp, o => ComputeHash(o))
                .ChangeTime(o => o.Timestamp)
                .Metadata((o, metadata) =>
                {
                    // metadata.Id goes through Convert.ToInt32, so an id that cannot be converted
                    // to int throws when this callback runs.
                    o.TagCombinationListId = Convert.ToInt32(metadata.Id);
                    o.CacheTimestamp = metadata.Timestamp;
                    return o;
                });
            
            // This runs once per instance, in the constructor, so the configuration is in place
            // before SaveTagCombinationListAsync can be called.
            documentDatabase.Configure(configuration);
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-256 and Base64-encodes the 32-byte digest, so every
        /// result is 44 characters long.
        /// </summary>
        private static string ComputeHash(string text)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        public async Task<TagCombinationListDto> SaveTagCombinationListAsync(TagCombinationListDto tagCombinationListDto, CancellationToken cancellationToken)
        {
            // Returns the object that CreateAsync hands back; ConfigureAwait(false) lets the
            // continuation run off the caller's synchronization context.
            return await documentDatabase.CreateAsync(tagCombinationListDto, cancellationToken).ConfigureAwait(false);
        }
    }
}
