using System.Xml.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar
{
    /// <summary>
    /// The settings of a Google calendar timeline, read from the elements of its text data.
    /// </summary>
    public class GoogleCalendarTextData
    {
        public GoogleCalendarTextData(string textData)
        {
            var root = XElement.Parse(textData);
            Organizer = (string)root.Element(nameof(Organizer));
            Location = (string)root.Element(nameof(Location));
            Summary = (string)root.Element(nameof(Summary));
        }

        public string Organizer { get; }

        public string Location { get; }

        public string Summary { get; }
    }
}
