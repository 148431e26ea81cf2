/*
 * Parses an auto tag timeline's XML text data. Each named child element of the root is copied into
 * a read-only property through XElement's explicit conversions.
 */
using System.Xml.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    /// <summary>
    /// The settings of an auto tag timeline, read from the elements of its text data; a missing
    /// element reads as null.
    /// </summary>
    public class AutoTagTimelineTextData
    {
        public AutoTagTimelineTextData(string textData)
        {
            // XElement.Parse throws on malformed XML or a null string, so construction fails
            // rather than giving a partly filled object.
            var root = XElement.Parse(textData);
            Activity = (string)root.Element(nameof(Activity));
            ActivityCategory = (string)root.Element(nameof(ActivityCategory));
            Intensity = (string)root.Element(nameof(Intensity));
            // A nullable cast yields null when the element is missing. An element whose text is
            // not a valid number or boolean throws a FormatException, while
            // <ValueIndex>3</ValueIndex> gives 3.
            ValueIndex = (int?)root.Element(nameof(ValueIndex));
            IncludeSkypeMessages = (bool?)root.Element(nameof(IncludeSkypeMessages));
            FirstParticipantOnly = (bool?)root.Element(nameof(FirstParticipantOnly));
            MinutesSinceLastMessage = (int?)root.Element(nameof(MinutesSinceLastMessage));
            ConversationMinimalMessageCount = (int?)root.Element(nameof(ConversationMinimalMessageCount));
            IncludeMessagesWithAttachment = (bool?)root.Element(nameof(IncludeMessagesWithAttachment));
        }

        public string Activity { get; }

        public string ActivityCategory { get; }

        public string Intensity { get; }

        public int? ValueIndex { get; }

        public bool? IncludeSkypeMessages { get; }

        public bool? FirstParticipantOnly { get; }

        public int? MinutesSinceLastMessage { get; }

        public int? ConversationMinimalMessageCount { get; }

        public bool? IncludeMessagesWithAttachment { get; }
    }
}
