/*
 * Parses Exchange calendar text data into four properties taken from the owner, the organizer and
 * the duration, and always reports success.
 */
using System.Collections.Generic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar
{
    public static class ExchangeCalendarHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var data = new ExchangeCalendarTextData(textData);

            // Owner and Organizer are dereferenced without a check, so the parsed data must supply
            // both.
            properties = new Dictionary<string, object>
            {
                {"DisplayName", data.Owner.DisplayName},
                {"Address", data.Organizer.SipAddress},
                {"Name", data.Organizer.DisplayName},
                {"Duration", data.Duration}
            };

            return true;
        }
    }
}
