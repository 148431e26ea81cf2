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
  }
}
