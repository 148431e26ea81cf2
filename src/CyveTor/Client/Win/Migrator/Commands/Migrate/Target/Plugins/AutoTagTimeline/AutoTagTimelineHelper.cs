/*
 * Maps auto-tag timeline text data into a property dictionary and always returns true. Four
 * entries are always present. Five optional settings are added only when the parsed text supplies
 * them, so a missing setting leaves no key rather than a null value.
 */
using System.Collections.Generic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline
{
    public static class AutoTagTimelineHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var data = new AutoTagTimelineTextData(textData);

            // ValueIndex falls back to 14 when the text data has none, while Activity,
            // ActivityCategory and Intensity are copied as they are, even when null.
            properties = new Dictionary<string, object>
            {
                {"Activity", data.Activity},
                {"ActivityCategory", data.ActivityCategory},
                {"Intensity", data.Intensity},
                {"ValueIndex", data.ValueIndex ?? 14}
            };

            if (data.IncludeSkypeMessages != null)
                properties.Add("IncludeSkypeMessages", data.IncludeSkypeMessages);

            if (data.FirstParticipantOnly != null)
                properties.Add("FirstParticipantOnly", data.FirstParticipantOnly);

            if (data.MinutesSinceLastMessage != null)
                properties.Add("MinutesSinceLastMessage", data.MinutesSinceLastMessage);

            if (data.ConversationMinimalMessageCount != null)
                properties.Add("ConversationMinimalMessageCount", data.ConversationMinimalMessageCount);

            if (data.IncludeMessagesWithAttachment != null)
                properties.Add("IncludeMessagesWithAttachment", data.IncludeMessagesWithAttachment);

            return true;
        }
    }
}
