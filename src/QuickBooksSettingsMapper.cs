/*
 * Maps the QuickBooks export settings read from a source database onto a new QuickBooksSettings
 * object for the target. It makes one read through the source reader, and the cancellation token
 * is passed only to that read. It then copies credentials, tokens, export options and the mapping
 * collections property by property.
 */
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;
using Shared.Storage.QuickBooksSettings;

internal class QuickBooksSettingsMapper
{
    public static QuickBooksSettings BuildQuickBooksSettings(SourceDatabaseReader source, CancellationToken cancellationToken)
    {
        var sourceQuickBooksExportSettings = source.GetQuickBooksExportSettings(cancellationToken);
        
        // When the source has no settings, the method returns null rather than an empty object, so
        // callers must handle a null result.
        if (sourceQuickBooksExportSettings == null)
        {
            return null;
        }
        
        // Each property is assigned directly, so collection properties keep whatever instances the
        // source object holds, with no conversion in between.
        var targetQuickBooksExportSettings = new QuickBooksSettings();
        targetQuickBooksExportSettings.ClientId = sourceQuickBooksExportSettings.ClientId;
        targetQuickBooksExportSettings.ClientSecret = sourceQuickBooksExportSettings.ClientSecret;
        targetQuickBooksExportSettings.AccessToken = sourceQuickBooksExportSettings.AccessToken;
        targetQuickBooksExportSettings.RefreshToken = sourceQuickBooksExportSettings.RefreshToken;
        targetQuickBooksExportSettings.RealmId = sourceQuickBooksExportSettings.RealmId;
        targetQuickBooksExportSettings.ExportMethod = sourceQuickBooksExportSettings.ExportMethod;
        targetQuickBooksExportSettings.ExportDestination = sourceQuickBooksExportSettings.ExportDestination;
        targetQuickBooksExportSettings.InvoiceReferenceNumberPrefix = sourceQuickBooksExportSettings.InvoiceReferenceNumberPrefix;
        targetQuickBooksExportSettings.ItemNameMapping = sourceQuickBooksExportSettings.ItemNameMapping;
        targetQuickBooksExportSettings.ItemAssociations = sourceQuickBooksExportSettings.ItemAssociations;
        targetQuickBooksExportSettings.AccountsReceivableAssociations = sourceQuickBooksExportSettings.AccountsReceivableAssociations;
        targetQuickBooksExportSettings.ItemTagWords = sourceQuickBooksExportSettings.ItemTagWords;
        return targetQuickBooksExportSettings;
    }
}
