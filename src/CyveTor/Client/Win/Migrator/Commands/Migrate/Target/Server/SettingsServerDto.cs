namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server
{
    /// <summary>
    /// One server setting: its key and its value as stored.
    /// </summary>
    public class SettingsServerDto
    {
        public string Key { get; set; }
        public string Settings { get; set; }
    }
}
