namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// How a timeline is marked as a favorite; the source stores it as a number.
    /// </summary>
    public enum TimelineFavoriteType
    {
        None
    }
}
