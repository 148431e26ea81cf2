// Stand-in for the outside storage library's QuickBooks settings (Shared.Storage.QuickBooksSettings), stored as a document in the target file.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.QuickBooksSettings
{
    public class QuickBooksSettings
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string RealmId { get; set; }
        public string ExportMethod { get; set; }
        public string ExportDestination { get; set; }
        public string InvoiceReferenceNumberPrefix { get; set; }
        public Dictionary<string, string> ItemNameMapping { get; set; }
        public Dictionary<string, string> ItemAssociations { get; set; }
        public Dictionary<string, string> AccountsReceivableAssociations { get; set; }
        public Dictionary<string, string> ItemTagWords { get; set; }
    }

    public class QuickBooksSettingsDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public QuickBooksSettingsDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            documentDatabase.Configure(DocumentConfiguration.Create<QuickBooksSettings>());
        }

        public Task SaveAsync(QuickBooksSettings quickBooksSettings, CancellationToken cancellationToken)
        {
            return documentDatabase.CreateAsync(quickBooksSettings, cancellationToken);
        }
    }
}
