/*
 * Sends a source timeline to the plugin helper that matches its SourceType and passes back the
 * view key, source address, schema name and properties that helper produces. Defaults come first,
 * from the arguments and the source timeline, so each helper overwrites only the outputs it owns.
 * The helper's result is returned as is, and a source type with no case succeeds with the defaults
 * and null properties.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeConversationHistoryCalls;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.Moves;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.OutlookCalendar;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.SkypeCalls;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins
{
    public static class TimelinePluginsHelper
    {
        public static bool MigrateTargetValues(SourceTimeline sourceTimeline, string timelineKey, MigrationInfo migrationInfo, out string viewTimelineKey, out string sourceAddress, out string schemaName, out System.Collections.Generic.Dictionary<string, object> properties)
        {
            // Every out parameter must be set before any return; a skypecalls timeline, for
            // instance, keeps this key and address but gets a new schema.
            viewTimelineKey = timelineKey;
            sourceAddress = sourceTimeline.SourceAddress;
            schemaName = sourceTimeline.SchemaName;
            properties = null;

            switch (sourceTimeline.SourceType)
            {
                // This is the only case that can return false; on failure the view key may be null
                // and the source address stays as it was.
                case "timeline":
                    return ServerTimelineHelper.MigrateTargetValues(sourceTimeline, out viewTimelineKey,
                        out sourceAddress, migrationInfo);

                case "ExchangeCalendarEvents":
                    // Classic cases cast the timeline to SourceClassicTimeline or
                    // SourceClassicTimelineAndTag to read TextData, so the SourceType must match
                    // the concrete type.
                    return ExchangeCalendarHelper.MigrateTargetValues(((SourceClassicTimeline)sourceTimeline).TextData,
                        out properties);

                case "skypecalls":
                    return SkypeCallsHelper.MigrateTargetValues(out schemaName);

                case "ExchangeConversationHistoryCallDialogs":
                    return ExchangeConversationHistoryCallsHelper.MigrateTargetValues(
                        ((SourceClassicTimeline)sourceTimeline).TextData, out properties);

                case "outlook_calendar":
                    return OutlookCalendarHelper.MigrateTargetValues(((SourceClassicTimeline)sourceTimeline).TextData,
                        out properties);

                case "google_calendar":
                    return GoogleCalendarHelper.MigrateTargetValues(((SourceClassicTimelineAndTag)sourceTimeline).TextData,
                        out viewTimelineKey, out properties);

                case "skype":
                    return AutoTagTimelineHelper.MigrateTargetValues(((SourceClassicTimelineAndTag)sourceTimeline).TextData, out properties);

                case "moves":
                    return MovesHelper.MigrateTargetValues(((SourceClassicTimelineAndTag)sourceTimeline).TextData,
                        out properties);
            }

            return true;
        }
    }
}
