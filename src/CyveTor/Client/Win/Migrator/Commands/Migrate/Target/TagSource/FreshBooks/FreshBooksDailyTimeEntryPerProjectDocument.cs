/*
 * Keeps, for one project and one day, the ids of the FreshBooks time entries a plugin owns, keyed
 * by an Index of the form "<unix seconds>_<project id>". CreateIndex builds that key, and GetDate
 * and GetProjectId split it back apart, so all three depend on the underscore separator and the
 * field order.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Shared;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    public class FreshBooksDailyTimeEntryPerProjectDocument
    {
        public string[] PluginOwnedTimeEntryIds { get; set; }

        public string Index { get; set; }

        public DateTime GetDate()
        {
            // The date is the text before the first underscore. An Index with no underscore yields
            // the whole string here.
            string datePart = Index.Split(new[] { '_' }).First();
            return datePart.ParseUnixTime();
        }

        public int GetProjectId()
        {
            // The second underscore-separated segment is the project id. int.Parse throws if that
            // segment is missing or not numeric.
            string projectId = Index.Split(new[] { '_' })[1];
            return int.Parse(projectId);
        }

        public static string CreateIndex(string projectId, DateTime date)
        {
            // The date part is written as Unix time, which GetDate parses back.
            return $"{new DateTimeOffset(date).ToUnixTimeSeconds()}_{projectId}";
        }

        /// <summary>
        /// A new document starts with an empty id array rather than null.
        /// </summary>
        public static FreshBooksDailyTimeEntryPerProjectDocument CreateNew(string projectId, DateTime date)
        {
            return new FreshBooksDailyTimeEntryPerProjectDocument
            {
                PluginOwnedTimeEntryIds = new string[0],
                Index = CreateIndex(projectId, date)
            };
        }
    }
}
