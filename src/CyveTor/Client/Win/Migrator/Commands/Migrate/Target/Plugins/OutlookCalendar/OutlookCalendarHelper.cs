/*
 * Parses Outlook calendar text data into two properties and always returns true.
 */
using System.Collections.Generic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.OutlookCalendar
{
    public static class OutlookCalendarHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var data = new OutlookCalendarTextData(textData);

            // The summary is stored under name and the location under address, so the keys do not
            // match the source field names.
            properties = new Dictionary<string, object>
            {
                {"name", data.Summary},
                {"address", data.Location}
            };

            return true;
        }
    }
}
