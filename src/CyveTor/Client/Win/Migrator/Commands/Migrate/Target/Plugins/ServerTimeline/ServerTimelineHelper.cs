/*
 * Rewrites a server timeline's source address so that it names the parent timeline instead of the
 * parent's numeric id, and yields the view key taken from that address. It returns false, keeping
 * the original address, when the address is malformed, the parent id is unknown, or the key
 * already exists.
 */
using System.Linq;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline
{
    public static class ServerTimelineHelper
    {
        public static bool MigrateTargetValues(SourceTimeline sourceTimeline, out string timelineKey, out string sourceAddress,
            MigrationInfo migrationInfo)
        {
            timelineKey = null;
            sourceAddress = sourceTimeline.SourceAddress;

            var addressParts = sourceAddress.Split(new[] {'/'});

            int parentTimelineId;
            string parentTimelineName;

            // For example, 12/abc/x with TimelineNames mapping 12 to Main gives key abc and
            // address Main/abc; the third segment must exist but is dropped.
            if (addressParts.Length != 3 ||
                !int.TryParse(addressParts[0], out parentTimelineId) ||
                !migrationInfo.TimelineNames.TryGetValue(parentTimelineId, out parentTimelineName))
                return false;

            var viewTimelineKey = addressParts[1];
            timelineKey = viewTimelineKey;

            if (migrationInfo.ViewTimelines.Any(viewTimeline => viewTimeline.TimelineKey == viewTimelineKey))
                return false;

            sourceAddress = string.Concat(parentTimelineName, "/", timelineKey);

            return true;
        }
    }
}
