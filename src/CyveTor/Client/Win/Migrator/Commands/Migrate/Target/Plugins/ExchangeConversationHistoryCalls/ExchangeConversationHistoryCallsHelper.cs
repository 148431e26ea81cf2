/*
 * Parses Exchange conversation-history call text data into properties holding the user's SIP
 * address and display name, and always returns true.
 */
using System.Collections.Generic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls.Dto;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeConversationHistoryCalls
{
    public static class ExchangeConversationHistoryCallsHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var data = new ExchangeConversationHistoryCallsTextData(textData);

            // User is dereferenced without a check, so the parsed data must include a user.
            properties = new Dictionary<string, object>
            {
                {"Address", data.User.SipAddress},
                {"Name", data.User.DisplayName}
            };

            return true;
        }
    }
}
