/*
 * Holds a work and a break TagNoteCombination. Both are set by the constructor and can be replaced
 * later through the public setters.
 */
using Finkit.ManicTime.Shared;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastPomodoroTag
    {
        public TagNoteCombination WorkTag { get; set; }
        public TagNoteCombination BreakTag { get; set; }

        public LastPomodoroTag(TagNoteCombination workTag, TagNoteCombination breakTag)
        {
            WorkTag = workTag;
            BreakTag = breakTag;
        }
    }
}
