using System.Xml.Linq;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls.Dto
{
    /// <summary>
    /// The settings of an Exchange conversation history calls timeline, read from its text data.
    /// </summary>
    public class ExchangeConversationHistoryCallsTextData
    {
        public ExchangeConversationHistoryCallsTextData(string textData)
        {
            User = new ExchangeParticipant(XElement.Parse(textData).Element(nameof(User)));
        }

        public ExchangeParticipant User { get; }
    }
}
