namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    /// <summary>
    /// The tags and notes that were last active, as stored in _LastActiveTagController.
    /// </summary>
    public class SourceLastActiveTagController
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
    }
}
