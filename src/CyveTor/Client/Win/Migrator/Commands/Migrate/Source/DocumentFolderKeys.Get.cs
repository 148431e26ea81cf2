namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class DocumentFolderKeys
    {
        /// <summary>
        /// The key of the folder that holds the documents of one document type.
        /// </summary>
        public static string Get(string documentType)
        {
            return "Documents/" + documentType;
        }
    }
}
