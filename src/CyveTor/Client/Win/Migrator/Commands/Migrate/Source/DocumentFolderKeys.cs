/*
 * Resolves hashed document-folder keys for websites and files to their document type names and to
 * the labels "Websites" and "Files". The public keys come from Get applied to the document type
 * names. A hash-keyed dictionary built at type load maps GetKeyHashFromKey's output back to those
 * names.
 */
using Finkit.ManicTime.Shared.DocumentTracking;
using Finkit.ManicTime.Shared.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class DocumentFolderKeys
    {
        private static readonly string WebSitesName = DocumentTypes.WebSite;
        private static readonly string FilesName = DocumentTypes.File;
        /// <summary>
        /// WebSitesName and FilesName are static readonly, not const, so they must stay declared
        /// above this line; moved below it, Get would receive null during type initialization.
        /// </summary>
        public static readonly string WebSites = Get(WebSitesName);
        public static readonly string Files = Get(FilesName);

        private static readonly Dictionary<string, string> _keyToDisplayKeys = new Dictionary<string, string>
    {
      { WebSites, WebSitesName },
      { Files, FilesName }
    };

        private static readonly Dictionary<string, string> _displayKeyToDisplayNames = new Dictionary<string, string>
    {
      { WebSitesName, "Websites" },
      { FilesName, "Files" }
    };

        /// <summary>
        /// This depends on _keyToDisplayKeys being initialized first, so keep this declaration
        /// below it.
        /// </summary>
        private static readonly Dictionary<string, string> _keyHashToDisplayKeyDictionary = _keyToDisplayKeys.ToDictionary( kv => kv.Key.GetHash(), kv => kv.Value );

        public static string GetDisplayKeyFromKeyHash( string keyHash )
        {
            return _keyHashToDisplayKeyDictionary.GetValueOrDefault( keyHash );
        }

        public static string GetDisplayNameFromKeyHash( string keyHash )
        {
            var key = GetDisplayKeyFromKeyHash( keyHash );
            return key != null ? _displayKeyToDisplayNames.GetValueOrDefault( key ) : null;
        }

        public static string GetKeyHashFromKey( string key )
        {
            return key?.GetHash();
        }
    }
}
