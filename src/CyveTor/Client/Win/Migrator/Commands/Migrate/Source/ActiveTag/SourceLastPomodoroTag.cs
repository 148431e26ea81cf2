namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    /// <summary>
    /// The pomodoro's work and break tags with their notes, as stored in the settings' pomodoro JSON.
    /// </summary>
    public class SourceLastPomodoroTag
    {
        public string[] WorkTags { get; set; }
        public string WorkNotes { get; set; }
        public string[] BreakTags { get; set; }
        public string BreakNotes { get; set; }
    }
}
