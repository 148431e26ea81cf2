using System.Xml.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto
{
    /// <summary>
    /// The settings of an Exchange calendar timeline, read from the elements of its text data.
    /// </summary>
    public class ExchangeCalendarTextData
    {
        public ExchangeCalendarTextData(string textData)
        {
            var root = XElement.Parse(textData);
            Owner = new ExchangeParticipant(root.Element(nameof(Owner)));
            Organizer = new ExchangeParticipant(root.Element(nameof(Organizer)));
            Duration = (int?)root.Element(nameof(Duration));
        }

        public ExchangeParticipant Owner { get; }

        public ExchangeParticipant Organizer { get; }

        public int? Duration { get; }
    }

    /// <summary>
    /// A person of an Exchange text data; a missing element gives a person with null values.
    /// </summary>
    public class ExchangeParticipant
    {
        public ExchangeParticipant(XElement element)
        {
            DisplayName = (string)element?.Element(nameof(DisplayName));
            SipAddress = (string)element?.Element(nameof(SipAddress));
        }

        public string DisplayName { get; }

        public string SipAddress { get; }
    }
}
