namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// Settings of a server tags instance in the source; appId names the app the instance belongs to.
    /// </summary>
    public class SourceServerTagSourceSettings
    {
        public string appId { get; set; }
    }
}
