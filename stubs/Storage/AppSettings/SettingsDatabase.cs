// Stand-in for the outside storage library's settings store (Shared.Storage.AppSettings): the settings record is stored as a document in the target file.
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.AppSettings
{
    public class SettingsDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public SettingsDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
        }

        public Task SaveAsync(DynamicSettings settings, CancellationToken cancellationToken)
        {
            return documentDatabase.CreateAsync(settings, cancellationToken);
        }
    }
}
