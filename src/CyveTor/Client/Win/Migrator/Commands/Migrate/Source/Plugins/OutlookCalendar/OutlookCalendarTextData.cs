using System.Xml.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar
{
    /// <summary>
    /// The settings of an Outlook calendar timeline, read from the elements of its text data.
    /// </summary>
    public class OutlookCalendarTextData
    {
        public OutlookCalendarTextData(string textData)
        {
            var root = XElement.Parse(textData);
            Summary = (string)root.Element(nameof(Summary));
            Location = (string)root.Element(nameof(Location));
        }

        public string Summary { get; }

        public string Location { get; }
    }
}
