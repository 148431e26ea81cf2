using System.Collections.Generic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
  /// <summary>
  /// Maps source ids to their target counterparts during a migration run.
  /// </summary>
  public class MigrationInfo
  {
    public Dictionary<int, string> SourceServerIdToTargetServerIdMap { get; } = new Dictionary<int, string>();
    /// <summary>
    /// Null until a primary server is set; setting null clears it.
    /// </summary>
    public int? PrimarySourceServerId { get; private set; } = null;
    public void SetPrimaryServer(int? primarySourceServerId)
    {
      this.PrimarySourceServerId = primarySourceServerId;
    }

    public Dictionary<int, ViewTimeline> SourceTimelineIdToTargetTimelineMap { get; } = new Dictionary<int, ViewTimeline>();

    /// <summary>
    /// When the source last updated its auto tags; null when it never did.
    /// </summary>
    public System.DateTime? LastAutoTagsUpdate { get; private set; }
    public void AddLastAutoTagsUpdate(System.DateTime? lastAutoTagsUpdate)
    {
      this.LastAutoTagsUpdate = lastAutoTagsUpdate;
    }

    /// <summary>
    /// The names of the source timelines by their source id.
    /// </summary>
    public Dictionary<int, string> TimelineNames { get; } = new Dictionary<int, string>();

    public IEnumerable<ViewTimeline> ViewTimelines => SourceTimelineIdToTargetTimelineMap.Values;

    /// <summary>
    /// The app whose server tags instances are migrated; instances of any other app are left out.
    /// </summary>
    public string AppId { get; set; }
  }
}
