/*
 * Plain settable properties holding the export's connection values, its method and destination, an
 * invoice number prefix, and four string-to-string maps.
 */
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport
{
    /// <summary>
    /// The QuickBooks export connection and mappings, as stored in the settings' QuickBooks export JSON.
    /// </summary>
    public class SourceQuickBooksExportSettings
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string RealmId { get; set; }
        public string ExportMethod { get; set; }
        public string ExportDestination { get; set; }
        public string InvoiceReferenceNumberPrefix { get; set; }
        /// <summary>
        /// None of the four maps has an initializer, so each stays null unless whoever fills the
        /// object sets it.
        /// </summary>
        public Dictionary<string, string> ItemNameMapping { get; set; }
        public Dictionary<string, string> ItemAssociations { get; set; }
        public Dictionary<string, string> AccountsReceivableAssociations { get; set; }
        public Dictionary<string, string> ItemTagWords { get; set; }
    }
}
