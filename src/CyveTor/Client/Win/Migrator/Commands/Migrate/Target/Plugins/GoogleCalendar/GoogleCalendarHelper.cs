/*
 * Parses Google calendar text data, returns its organizer as the view timeline key and its
 * location and summary as properties, and always returns true.
 */
using System.Collections.Generic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar
{
    public static class GoogleCalendarHelper
    {
        public static bool MigrateTargetValues(string textData, out string viewTimelineKey,
            out Dictionary<string, object> properties)
        {
            var data = new GoogleCalendarTextData(textData);

            // This replaces the key that TimelinePluginsHelper preset from its caller.
            viewTimelineKey = data.Organizer;

            properties = new Dictionary<string, object>
            {
                {"location", data.Location},
                {"summary", data.Summary}
            };

            return true;
        }
    }
}
