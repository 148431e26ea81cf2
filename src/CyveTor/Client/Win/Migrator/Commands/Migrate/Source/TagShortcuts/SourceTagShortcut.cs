using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts
{
    /// <summary>
    /// A tag shortcut of the source: its name, time and the tag parts it applies; the older rows
    /// hold a tag id and a key code instead.
    /// </summary>
    public class SourceTagShortcut
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public DateTime Time { get; set; }
        public string TagParts { get; set; }
        public long TagId { get; set; }
        public string KeyCode { get; set; }

        /// <summary>
        /// Maps a row of Id, Name, Time, TagParts.
        /// </summary>
        public static SourceTagShortcut Map(object[] values)
        {
            return new SourceTagShortcut
            {
                Id = (int)values[0],
                Name = (string)values[1],
                Time = (DateTime)values[2],
                TagParts = (string)values[3]
            };
        }
    }
}
