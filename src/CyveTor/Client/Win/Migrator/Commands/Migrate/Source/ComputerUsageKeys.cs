/*
 * Maps hashed computer-usage keys back to their bare state names and display names. Each public
 * key is the prefix plus a bare name, and a hash-keyed dictionary built once at type load lets
 * callers go from a hash to the bare name, then to a display name. GetKeyHashFromKey uses the same
 * GetHash call, so its output resolves here.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Shared.Helpers;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public static class ComputerUsageKeys
    {
        private const string PREFIX = "ManicTime/";
        /// <summary>
        /// ActiveName is declared below but is a const, so it is inlined and Active is
        /// "ManicTime/Active" whatever the declaration order.
        /// </summary>
        public static readonly string Active = PREFIX + ActiveName;
        private const string ActiveName = "Active";
        public static readonly string Away = PREFIX + AwayName;
        private const string AwayName = "Away";
        public static readonly string SessionLocked = PREFIX + SessionLockedName;
        private const string SessionLockedName = "SessionLocked";
        public static readonly string PowerOff = PREFIX + PowerOffName;
        private const string PowerOffName = "PowerOff";

        private static readonly Dictionary<string, string> _keyToDisplayKeys = new Dictionary<string, string>
    {
      { Active, ActiveName },
      { Away, AwayName },
      { SessionLocked, SessionLockedName },
      { PowerOff, PowerOffName }
    };

        private static readonly Dictionary<string, string> _displayKeyToDisplayNames = new Dictionary<string, string>
    {
      { ActiveName, "" },
      { AwayName, "" },
      { SessionLockedName, "" },
      { PowerOffName, "" }
    };

        /// <summary>
        /// The lookup is keyed by the hash of the full prefixed key, such as "ManicTime/Away". The
        /// value is the bare name used by _displayKeyToDisplayNames.
        /// </summary>
        private static readonly Dictionary<string, string> _keyHashToDisplayKeyDictionary = _keyToDisplayKeys.ToDictionary(kv => kv.Key.GetHash(), kv => kv.Value);

        /// <summary>
        /// Returns null for a hash that matches none of the four keys.
        /// </summary>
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
            // Hash the full prefixed key, for example Away ("ManicTime/Away") and not the bare
            // "Away", so the result matches the lookup table.
            return key?.GetHash();
        }
    }
}
