/*
 * Holds the identifier and instance name of a source database, unchangeable once constructed.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceDatabaseSettings
    {
        private readonly string _databaseId;
        private readonly string _instanceName;
        /// <summary>
        /// Nullable, so it carries three states: true, false, or null when the caller supplies no
        /// value; nothing here substitutes a default.
        /// </summary>
        private readonly bool? _isDefaultInstanceName;

        public string DatabaseId => _databaseId;

        public string InstanceName => _instanceName;

        public bool? IsDefaultInstanceName => _isDefaultInstanceName;

        public SourceDatabaseSettings( string databaseId, string instanceName, bool? isDefaultInstanceName )
        {
            _databaseId = databaseId;
            _instanceName = instanceName;
            _isDefaultInstanceName = isDefaultInstanceName;
        }
    }
}
