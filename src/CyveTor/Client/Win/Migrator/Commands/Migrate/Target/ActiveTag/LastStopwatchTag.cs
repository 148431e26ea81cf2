/*
 * Plain holders for tag-and-note pairs and for a list of last timer durations; LastStopwatchTag
 * adds nothing to TagNoteCombination beyond its type.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastStopwatchTag : TagNoteCombination
    {
        public LastStopwatchTag( string[] tags, string notes ) : base( tags, notes )
        {
        }
    }

    public class LastTimerDurations
    {
        public System.Collections.Generic.List<LastDurationKeyValuePair> DurationList { get; set; }

        public LastTimerDurations(System.Collections.Generic.List<LastDurationKeyValuePair> durationList)
        {
            DurationList = durationList;
        }

    }

    public class TagNoteCombination
    {
        /// <summary>
        /// The array is kept by reference, so callers can still change its contents even though the
        /// property has only a getter.
        /// </summary>
        public string[] Tags { get; }
        public string Notes { get; }

        public TagNoteCombination( string[] tags, string notes )
        {
            Tags = tags;
            Notes = notes;
        }
    }
}
